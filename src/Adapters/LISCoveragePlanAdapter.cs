using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Core.WebCore.Configuration;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Adapts external coverage plans to price plans and manages the analysis prices under each plan.
/// Every public operation here returns a FluentResults result and logs what it does instead of
/// throwing.
/// </summary>
public class LISCoveragePlanAdapter : LISCommonAdapter, ILISCoveragePlanAdapter
{
    private readonly ILogger<LISCoreAdapter> _logger;
    private IStringLocalizer<AntiCorruptionResource> _localizer => LazyGetRequiredService<IStringLocalizer<AntiCorruptionResource>>();

    /// <summary>Configuration key for the GLab currency to use when creating price plans from
    /// external coverage plans. The external dto carries no currency, so we always attach a
    /// consistent default.</summary>
    private const string DefaultCurrencyIdConfigKey = "DefaultCurrencyId";

    /// <summary>Configuration key for the default GLab price plan id.</summary>
    private const string DefaultPricePlanIdConfigKey = "DefaultPricePlanId";

    /// <summary>Fallback currency id if the configuration key is missing or unparseable.</summary>
    private const int FallbackLisCurrencyId = 1;

    /// <summary>GLab IsDeleted value meaning the row is deleted.</summary>
    private const byte DeletedFlag = 1;

    public LISCoveragePlanAdapter(ILogger<LISCoreAdapter> logger
        , IAbpLazyServiceProvider lazyServiceProvider) : base(logger, lazyServiceProvider)
    {
        _logger = logger;
    }

    private IUnitOfWork UnitOfWork => LazyGetRequiredService<IUnitOfWork>();

    /// <summary>
    /// Creates a new price plan in the LIS system using the provided external coverage plan data
    /// and the resolved LIS insurance company id. Scoping by insurance company keeps price plans
    /// per provider; affiliate branches are supplied via HospitalBranchIds so every price plan
    /// carries the same branch scoping used by hospital insurance operations.
    /// </summary>
    public async Task<Result<int>> CreatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default)
    {
        try
        {
            var pricePlanCoreService = LazyGetRequiredService<PricePlanCoreService>();

            _logger.LogInformation(
                "CoveragePlan Adapter: Creating price plan '{Name}' for external coverage plan {ExternalId}",
                externalDto.Name, externalDto.ExternalCoveragePlanId);

            // The external dto has no currency - resolve one from configuration (fallback 1)
            var lisCurrencyId = await ResolveDefaultCurrencyIdAsync();

            var pricePlanDto = BuildPricePlanDto(externalDto, lisInsuranceCompanyId, lisCurrencyId, hospitalBranchIds);

            var isInsert = pricePlanCoreService.AddPricePlan(pricePlanDto);

            if (!isInsert)
            {
                _logger.LogError(
                    "CoveragePlan Adapter: Price plan creation failed for '{Name}'", externalDto.Name);
                return Result.Fail<int>(_localizer["CoveragePlan:PricePlanCreationFailed", externalDto.Name]);
            }

            // The core AddPricePlan does not surface the created id, so resolve it back by
            // name + insurance company (group same company AND name) - most recently created record wins.
            var lisPricePlanId = UnitOfWork.PricePlan
                .GetWhere(x => x.Name == externalDto.Name && x.InsuranceCompanyId == lisInsuranceCompanyId)
                .OrderByDescending(x => x.PricePlanId)
                .Select(x => x.PricePlanId)
                .FirstOrDefault();

            // FirstOrDefault on an int projection gives 0 when nothing matches, so 0 means the
            // inserted row could not be found again.
            if (lisPricePlanId <= 0)
            {
                _logger.LogError(
                    "CoveragePlan Adapter: Could not resolve created price plan id for '{Name}'", externalDto.Name);
                return Result.Fail<int>(_localizer["CoveragePlan:PricePlanCreationFailed", externalDto.Name]);
            }

            _logger.LogInformation(
                "CoveragePlan Adapter: Price plan created successfully, PricePlanId {Id}", lisPricePlanId);

            return Result.Ok(lisPricePlanId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CoveragePlan Adapter: Error creating price plan '{Name}'", externalDto.Name);
            // The raw exception message is returned here, not a localized text, so callers get
            // both localized and unlocalized failure reasons.
            return Result.Fail<int>(ex.Message);
        }
    }

    /// <summary>
    /// Updates an existing price plan in the LIS system based on external coverage plan data.
    /// </summary>
    public async Task<Result> UpdatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisPricePlanId, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default)
    {
        try
        {
            var pricePlanCoreService = LazyGetRequiredService<PricePlanCoreService>();

            _logger.LogInformation(
                "CoveragePlan Adapter: Updating price plan {LisId} for external coverage plan {ExternalId}",
                lisPricePlanId, externalDto.ExternalCoveragePlanId);

            // The external dto has no currency - resolve one from configuration (fallback 1)
            var lisCurrencyId = await ResolveDefaultCurrencyIdAsync();

            var pricePlanDto = BuildPricePlanDto(externalDto, lisInsuranceCompanyId, lisCurrencyId, hospitalBranchIds);
            // The DTO is built the same way as on create, so the target row is chosen only by
            // setting the id after building.
            pricePlanDto.PricePlanId = lisPricePlanId;

            var isUpdated = pricePlanCoreService.EditPricePlan(pricePlanDto);

            if (!isUpdated)
            {
                _logger.LogError(
                    "CoveragePlan Adapter: Price plan update failed for {LisId}", lisPricePlanId);
                return Result.Fail(_localizer["CoveragePlan:PricePlanUpdateFailed", lisPricePlanId]);
            }

            _logger.LogInformation(
                "CoveragePlan Adapter: Price plan updated successfully, PricePlanId {Id}", lisPricePlanId);

            return Result.Ok();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CoveragePlan Adapter: Error updating price plan {LisId}", lisPricePlanId);
            return Result.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Loads the configured default GLab price plan id from the configured default
    /// price plan configuration key.
    /// </summary>
    public async Task<Result<int>> GetDefaultPricePlanIdAsync(CancellationToken cancellationToken = default)
    {
        var configCoreService = LazyGetRequiredService<ConfigurationCoreService>();

        var value = await configCoreService.GetConfigurationValueAsync(DefaultPricePlanIdConfigKey);

        // A missing value, a value that does not parse, or zero or a negative number all count as
        // invalid. For example "abc", "0" and "-3" fail, while "12" passes on to the existence
        // check below.
        if (!int.TryParse(value, out var pricePlanId) || pricePlanId <= 0)
        {
            _logger.LogError(
                "CoveragePlan Adapter: Configuration key '{Key}' missing or invalid (value '{Value}')",
                DefaultPricePlanIdConfigKey, value);

            return Result.Fail<int>(_localizer["PricePlan:DefaultPricePlanIdInvalid"]);
        }

        var pricePlanCoreService = LazyGetRequiredService<PricePlanCoreService>();
        var pricePlan = pricePlanCoreService.GetByPricePlanId(pricePlanId);

        // An id of 0 is treated the same as null, because the core service may return an empty
        // object rather than null.
        if (pricePlan == null || pricePlan.PricePlanId == 0)
        {
            _logger.LogError(
                "CoveragePlan Adapter: Configured default price plan {PricePlanId} was not found in GLab",
                pricePlanId);

            return Result.Fail<int>(_localizer["PricePlan:DefaultPricePlanNotFound", pricePlanId]);
        }

        return Result.Ok(pricePlanId);
    }

    /// <summary>
    /// Resolves the GLab default currency from configuration with a safe fallback.
    /// </summary>
    private async Task<int> ResolveDefaultCurrencyIdAsync()
    {
        var configCoreService = LazyGetRequiredService<ConfigurationCoreService>();

        var value = await configCoreService.GetConfigurationValueAsync(DefaultCurrencyIdConfigKey);

        // Unlike the default price plan, a bad currency setting does not fail the call. It logs a
        // warning and falls back to 1, so create and update still go ahead.
        if (int.TryParse(value, out var currencyId) && currencyId > 0)
        {
            return currencyId;
        }

        _logger.LogWarning(
            "CoveragePlan Adapter: Configuration key '{Key}' missing or invalid (value '{Value}'); using fallback currency id {Fallback}",
            DefaultCurrencyIdConfigKey, value, FallbackLisCurrencyId);

        return FallbackLisCurrencyId;
    }

    /// <summary>
    /// Builds a PricePlanDTO from the external coverage plan. The external dto carries no
    /// currency, so the supplied default LIS currency is attached.
    /// </summary>
    private static PricePlanDTO BuildPricePlanDto(ExternalCoveragePlanDto externalDto, int lisInsuranceCompanyId, int lisCurrencyId, string hospitalBranchIds)
    {
        return new PricePlanDTO
        {
            Name = externalDto.Name,
            InsuranceCompanyId = lisInsuranceCompanyId,
            CurrencyId = lisCurrencyId,
            CoveragePercentage = externalDto.CoveragePercentage,
            DefaultDiscountPercentage = externalDto.DefaultDiscountPercentage,
            IsDefault = externalDto.IsDefault,
            IsActive = externalDto.IsActive,
            NotificationSkipped = externalDto.NotificationSkipped,
            LockSyncWithParent = externalDto.LockSyncWithParent,
            HospitalBranchIds = hospitalBranchIds ?? string.Empty
        };
    }

    /// <summary>
    /// Upserts a single AnalysisPricePlan row for the given GLab price plan, analysis and
    /// tax-inclusive prices. Inserts when no live row exists for the (price plan, analysis)
    /// pair, otherwise updates its prices.
    /// </summary>
    public Task<Result<AnalysisPricePlanUpsertOutcome>> UpsertAnalysisPricePlanAsync(int lisPricePlanId, int lisAnalysisId, decimal patientPrice, decimal insurancePrice, CancellationToken cancellationToken = default)
    {
        try
        {
            var analysisPricePlanCoreService = LazyGetRequiredService<AnalysisPricePlanCoreService>();

            // Rows flagged as deleted are ignored, so a pair that was soft-deleted earlier gets a
            // new row inserted instead of the old one being revived.
            var existing = UnitOfWork.AnalysisPricePlan
                .GetWhere(x => x.PricePlanId == lisPricePlanId && x.AnalysisId == lisAnalysisId && x.IsDeleted != DeletedFlag)
                .FirstOrDefault();

            var dto = new AnalysisPricePlanDTO
            {
                PricePlanId = lisPricePlanId,
                AnalysisId = lisAnalysisId,
                PatientPrice = patientPrice,
                InsuranceCompanyPrice = insurancePrice
            };

            if (existing != null)
            {
                // The stored default prices are copied across so that the edit changes only the
                // patient and insurance prices and leaves the defaults as they were.
                dto.AnalysisPricePlanId = existing.AnalysisPricePlanId;
                dto.DefaultPatientPrice = existing.DefaultPatientPrice;
                dto.DefaultInsuranceCompanyPrice = existing.DefaultInsuranceCompanyPrice;

                var isUpdated = analysisPricePlanCoreService.EditAnalysisPricePlan(dto);

                if (!isUpdated)
                {
                    _logger.LogError(
                        "CoveragePlan Adapter: AnalysisPricePlan update failed for PricePlanId {PricePlanId}, AnalysisId {AnalysisId}",
                        lisPricePlanId, lisAnalysisId);
                    // The analysis id is passed before the price plan id; the localized messages
                    // depend on this order.
                    return Task.FromResult(Result.Fail<AnalysisPricePlanUpsertOutcome>(
                        _localizer["CoveragePlan:AnalysisPricePlanUpdateFailed", lisAnalysisId, lisPricePlanId]));
                }

                return Task.FromResult(Result.Ok(AnalysisPricePlanUpsertOutcome.Updated));
            }

            // Inserts do not set any default prices; only the two supplied prices go into the DTO.
            var isInserted = analysisPricePlanCoreService.AddAnalysisPricePlan(dto);

            if (!isInserted)
            {
                _logger.LogError(
                    "CoveragePlan Adapter: AnalysisPricePlan insert failed for PricePlanId {PricePlanId}, AnalysisId {AnalysisId}",
                    lisPricePlanId, lisAnalysisId);
                return Task.FromResult(Result.Fail<AnalysisPricePlanUpsertOutcome>(
                    _localizer["CoveragePlan:AnalysisPricePlanCreationFailed", lisAnalysisId, lisPricePlanId]));
            }

            return Task.FromResult(Result.Ok(AnalysisPricePlanUpsertOutcome.Added));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "CoveragePlan Adapter: Error upserting AnalysisPricePlan for PricePlanId {PricePlanId}, AnalysisId {AnalysisId}",
                lisPricePlanId, lisAnalysisId);
            return Task.FromResult(Result.Fail<AnalysisPricePlanUpsertOutcome>(ex.Message));
        }
    }

    /// <summary>
    /// Soft-deletes the live AnalysisPricePlan row for the given (price plan, analysis) pair,
    /// when one exists. Ok(true) When a row existed and has been soft-deleted, Ok(false) When
    /// no row existed, or Fail when the soft-delete could not be applied.
    /// </summary>
    public Task<Result<bool>> DeleteAnalysisPricePlanAsync(int lisPricePlanId, int lisAnalysisId, CancellationToken cancellationToken = default)
    {
        try
        {
            var analysisPricePlanCoreService = LazyGetRequiredService<AnalysisPricePlanCoreService>();

            var existing = UnitOfWork.AnalysisPricePlan
                .GetWhere(x => x.PricePlanId == lisPricePlanId && x.AnalysisId == lisAnalysisId && x.IsDeleted != DeletedFlag)
                .FirstOrDefault();

            if (existing == null)
            {
                return Task.FromResult(Result.Ok(false));
            }

            // A single id is wrapped in a list because the core service deletes by list. A failed
            // delete comes back as a false Status and becomes a Fail.
            DeleteStatusViewModel deleteResult = analysisPricePlanCoreService
                .DeleteAnalysisPricePlanList(new List<int> { existing.AnalysisPricePlanId });

            if (!deleteResult.Status)
                return Task.FromResult(Result.Fail<bool>(
                    _localizer["CoveragePlan:AnalysisPricePlanDeletionFailed", lisAnalysisId, lisPricePlanId]));

            return Task.FromResult(Result.Ok(deleteResult.Status));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "CoveragePlan Adapter: Error deleting AnalysisPricePlan for PricePlanId {PricePlanId}, AnalysisId {AnalysisId}",
                lisPricePlanId, lisAnalysisId);
            return Task.FromResult(Result.Fail<bool>(ex.Message));
        }
    }

    /// <summary>
    /// Returns the distinct, non-deleted analysis ids covered under the given GLab price plan.
    /// </summary>
    public Task<Result<List<int>>> GetAnalysisIdsForPricePlanAsync(int lisPricePlanId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Distinct collapses duplicate live rows for the same analysis, so each id appears
            // once. When nothing matches, the result is an empty list, not a failure.
            var analysisIds = UnitOfWork.AnalysisPricePlan
                .GetWhere(x => x.PricePlanId == lisPricePlanId && x.IsDeleted != DeletedFlag)
                .Select(x => x.AnalysisId)
                .Distinct()
                .ToList();

            return Task.FromResult(Result.Ok(analysisIds));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "CoveragePlan Adapter: Error listing AnalysisPricePlan analyses for PricePlanId {PricePlanId}",
                lisPricePlanId);
            return Task.FromResult(Result.Fail<List<int>>(ex.Message));
        }
    }

    /// <summary>
    /// Exposes the base system-user setup through this adapter's interface.
    /// </summary>
    public async Task SetupSystemUserContextAsync()
    {
        await base.SetupSystemUserContextAsync();
    }
}
