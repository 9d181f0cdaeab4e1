/*
 * Turns an external insurance provider record into the LIS insurance company model, then creates
 * or updates that company through a core service fetched lazily from the service provider. Both
 * public operations build the same DTO through BuildInsuranceCompanyDtoAsync, which adds a region
 * from configuration and a contract condition and contract type from the unit of work. Create has
 * no id from the core service, so it reads the new id back by company name after inserting. Update
 * writes the caller's id onto the DTO before saving. Failures and thrown exceptions are logged and
 * returned as FluentResults failures instead of being rethrown.
 */
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Core.WebCore.Configuration;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.Common.ServiceContracts.Configuration;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Reason:
/// - Implements Injection on a.Adapter to jmake muttiple impl - SOLID Single Functionlity 
/// - this adapter mission is to confirm dependancy injection in imit class 
/// - to make sure we get only our target to be consumed
/// - Inheritance to logs and injections 
/// - old poisonus dependances
/// </summary>
public class LISInsuranceProviderAdapter : LISCommonAdapter, ILISInsuranceProviderAdapter
{
    /// <summary>
    /// The same logger instance is also passed to the base constructor, so this class and the base
    /// log under one category.
    /// </summary>
    private readonly ILogger<LISCoreAdapter> _logger;

    public LISInsuranceProviderAdapter(ILogger<LISCoreAdapter> logger, IAbpLazyServiceProvider lazyServiceProvider) : base(logger, lazyServiceProvider)
    {
        _logger = logger;
    }

    /// <summary>
    /// The localizer and the unit of work are not injected through the constructor; each property
    /// access goes through the base class's LazyGetRequiredService.
    /// </summary>
    private IStringLocalizer<AntiCorruptionResource> _localizer => LazyGetRequiredService<IStringLocalizer<AntiCorruptionResource>>();
    private IUnitOfWork UnitOfWork => LazyGetRequiredService<IUnitOfWork>();

    public async Task<Result<int>> CreateInsuranceCompanyAsync(
        ExternalInsuranceProviderDto externalDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The core service is fetched as a concrete class on every call, not through an
            // interface.
            var insuranceCompanyCoreService = LazyGetRequiredService<InsuranceCompanyCoreService>();

            _logger.LogInformation(
                "InsuranceProvider Adapter: Creating insurance company '{Name}' for external provider {ExternalId}",
                externalDto.Name,
                externalDto.ExternalInsuranceProviderId);

            // If the DTO cannot be built, for example because DefaultRegionId is invalid, nothing
            // is inserted and the builder's errors are passed to the caller unchanged.
            var dtoResult = await BuildInsuranceCompanyDtoAsync(externalDto);
            if (dtoResult.IsFailed)
            {
                return Result.Fail<int>(dtoResult.Errors);
            }

            // The core service returns only a bool, so the new company's id has to be found with a
            // separate query below.
            var isInsert = await insuranceCompanyCoreService.AddInsuranceCompanyAsync(dtoResult.Value);
            
            if (!isInsert)
            {
                _logger.LogError(
                    "InsuranceProvider Adapter: Insurance company creation failed for '{Name}'",
                    externalDto.Name);
                return Result.Fail<int>(_localizer["InsuranceProvider:InsuranceCompanyCreationFailed", externalDto.Name]);
            }

            // The id is found by name and the highest matching id wins: if rows named "X" have ids
            // 4 and 9, the result is 9. FirstOrDefault gives 0 when no row matches.
            int lisInsuranceCompanyId = UnitOfWork.InsuranceCompany
                .GetWhere(x => x.Name == externalDto.Name)
                .OrderByDescending(x => x.InsuranceCompanyId)
                .Select(x => x.InsuranceCompanyId)
                .FirstOrDefault();

            // A result of 0 or less means no row was found, and it returns the same localized
            // message as a failed insert.
            if (lisInsuranceCompanyId <= 0)
            {
                _logger.LogError(
                    "InsuranceProvider Adapter: Could not resolve created insurance company id for '{Name}'",
                    externalDto.Name);
                return Result.Fail<int>(_localizer["InsuranceProvider:InsuranceCompanyCreationFailed", externalDto.Name]);
            }

            _logger.LogInformation(
                "InsuranceProvider Adapter: Insurance company created successfully, InsuranceCompanyId {Id}",
                lisInsuranceCompanyId);
            return Result.Ok(lisInsuranceCompanyId);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "InsuranceProvider Adapter: Error creating insurance company '{Name}'",
                externalDto.Name);
            // Only the exception message reaches the caller; the full exception goes to the log
            // only.
            return Result.Fail<int>(ex.Message);
        }
    }

    public async Task<Result> UpdateInsuranceCompanyAsync(
        ExternalInsuranceProviderDto externalDto,
        int lisInsuranceCompanyId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var insuranceCompanyCoreService = LazyGetRequiredService<InsuranceCompanyCoreService>();

            _logger.LogInformation(
                "InsuranceProvider Adapter: Updating insurance company {LisId} for external provider {ExternalId}",
                lisInsuranceCompanyId,
                externalDto.ExternalInsuranceProviderId);

            // The same builder as create is used, so an update also resets the region, contract
            // condition and contract type to the defaults it picks.
            var dtoResult = await BuildInsuranceCompanyDtoAsync(externalDto);
            if (dtoResult.IsFailed)
            {
                return Result.Fail(dtoResult.Errors);
            }

            var dto = dtoResult.Value;
            // The builder never sets InsuranceCompanyId, so the caller's id must be assigned here
            // to target the existing row.
            dto.InsuranceCompanyId = lisInsuranceCompanyId;

            var isUpdated = await insuranceCompanyCoreService.EditInsuranceCompanyAsync(dto);
           
            if (isUpdated == false)
            {
                _logger.LogError(
                    "InsuranceProvider Adapter: Insurance company update failed for {LisId}",
                    lisInsuranceCompanyId);
                return Result.Fail(_localizer["InsuranceProvider:InsuranceCompanyUpdateFailed", lisInsuranceCompanyId]);
            }

            _logger.LogInformation(
                "InsuranceProvider Adapter: Insurance company updated successfully, InsuranceCompanyId {Id}",
        lisInsuranceCompanyId);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "InsuranceProvider Adapter: Error updating insurance company {LisId}",
                lisInsuranceCompanyId);
            return Result.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Builds a new, unsaved DTO from the external record, or fails when no usable default region
    /// is configured.
    /// </summary>
    private async Task<Result<InsuranceCompanyDTO>> BuildInsuranceCompanyDtoAsync(ExternalInsuranceProviderDto externalDto)
    {
        var configurationService = LazyGetRequiredService<IConfigurationCoreService>();
        var defaultRegionIdStr = await configurationService.GetConfigurationValueAsync("DefaultRegionId");
        // The configured value must parse as an integer greater than zero; "abc", "0", "-3" and
        // null all fail.
        if (!int.TryParse(defaultRegionIdStr, out int defaultRegionId) || defaultRegionId <= 0)
        {
            return Result.Fail<InsuranceCompanyDTO>(_localizer["InsuranceProvider:DefaultRegionIdInvalid"]);
        }

        // Each query takes the first id in whatever order GetAll returns, and gives the type's
        // default value when the table is empty.
        var contractConditionId = UnitOfWork.ContractCondition.GetAll().Select(x => x.ContractConditionId).FirstOrDefault();
        var contractTypeId = UnitOfWork.ContractTypeCondition.GetAll().Select(x => x.ContractTypeId).FirstOrDefault();

        // Local server time is used for the contract date defaults.
        var now = DateTime.Now;

        var dto = new InsuranceCompanyDTO
        {
            Name = externalDto.Name,
            MaxTestPerPatient = externalDto.MaxTestPerPatient,
            MaxTestPerClient = externalDto.MaxTestPerClient,
            MaxAmountPerUser = externalDto.MaxAmountPerUser,
            MaxAmountPerClient = externalDto.MaxAmountPerClient,
            RegionId = defaultRegionId,
            ContractConditionId = contractConditionId,          
            ContractTypeId = contractTypeId,                    
            ContractAutoRenewel = (byte)(externalDto.ContractAutoRenewal ? 1 : 0),
            ContractStartTime = externalDto.ContractStartTime ?? now,
            ContractEndTime = externalDto.ContractEndTime ?? (externalDto.ContractStartTime ?? now).AddYears(1),
            ContractPassword = externalDto.ContractPassword ?? string.Empty,
            VisitMinimumPaidPercentage = externalDto.VisitMinimumPaidPercentage,
            IsActive = externalDto.IsActive
        };

        return Result.Ok(dto);
    }

    /// <summary>
    /// Makes the base class's system user context setup public by awaiting the base implementation.
    /// </summary>
    public async Task SetupSystemUserContextAsync()
    {
        await base.SetupSystemUserContextAsync();
    }
}
