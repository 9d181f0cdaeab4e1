/*
 * Contract for storing links between external coverage plans and LIS price plans. It offers
 * create, read, update and delete by mapping Guid, plus lookups from either side: external plan
 * Guid, external plan code or LIS price plan id. Single-entity calls return FluentResults values,
 * and GetQueryableAsync hands back an IQueryable for callers to filter.
 */
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using Volo.Abp.Guids;
using FluentResults;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// ICoveragePlanMappingManager interface.
/// </summary>
public interface ICoveragePlanMappingManager
{
    Task<Result<Entities.CoveragePlanMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<Entities.CoveragePlanMappingEntity>> CreateAsync(CreateCoveragePlanMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result<Entities.CoveragePlanMappingEntity>> UpdateAsync(Guid id, UpdateCoveragePlanMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IQueryable<Entities.CoveragePlanMappingEntity>> GetQueryableAsync();
    Task<Result<Entities.CoveragePlanMappingEntity>> GetByExternalCoveragePlanIdAsync(Guid externalCoveragePlanId, CancellationToken cancellationToken = default);
    Task<Result<Entities.CoveragePlanMappingEntity>> GetByExternalCoveragePlanCodeAsync(string externalCoveragePlanCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reverse lookup, going from an LIS price plan id back to its external coverage plan mapping.
    /// </summary>
    Task<Result<Entities.CoveragePlanMappingEntity>> GetByLisPricePlanIdAsync(int lisPricePlanId, CancellationToken cancellationToken = default);
}
