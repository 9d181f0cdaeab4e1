/*
 * Contract for storing links between external insurance providers and LIS insurance companies. It
 * offers create, read, update and delete by mapping Guid, plus lookups by external provider Guid,
 * external provider code or LIS insurance company id. Single-entity calls return FluentResults
 * values, and GetQueryableAsync returns an IQueryable for callers to filter.
 */
using GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;
using Volo.Abp.Guids;
using FluentResults;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// IInsuranceProviderMappingManager interface.
/// </summary>
public interface IInsuranceProviderMappingManager
{
    Task<Result<Entities.InsuranceProviderMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<Entities.InsuranceProviderMappingEntity>> CreateAsync(CreateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result<Entities.InsuranceProviderMappingEntity>> UpdateAsync(Guid id, UpdateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IQueryable<Entities.InsuranceProviderMappingEntity>> GetQueryableAsync();
    Task<Result<Entities.InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderIdAsync(Guid externalInsuranceProviderId, CancellationToken cancellationToken = default);
    Task<Result<Entities.InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderCodeAsync(string externalInsuranceProviderCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reverse lookup from the LIS insurance company id back to its external provider mapping.
    /// </summary>
    Task<Result<Entities.InsuranceProviderMappingEntity>> GetByLisInsuranceCompanyIdAsync(int lisInsuranceCompanyId, CancellationToken cancellationToken = default);
}
