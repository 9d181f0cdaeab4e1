/*
 * Contract for storing links between external orders and LIS visits. It offers create, read,
 * update and delete by mapping Guid, plus lookups by external order Guid, external order code, LIS
 * visit id or LIS visit HIS code. Single-entity calls return FluentResults values, and the
 * queryable is returned directly.
 */
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using Volo.Abp.Guids;
using FluentResults;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// IExternalOrderMappingManager interface.
/// </summary>
public interface IExternalOrderMappingManager
{
    Task<Result<Entities.ExternalOrderMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalOrderMappingEntity>> CreateAsync(CreateExternalOrderMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalOrderMappingEntity>> UpdateAsync(Guid id, UpdateExternalOrderMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IQueryable<Entities.ExternalOrderMappingEntity>> GetQueryableAsync();
    Task<Result<Entities.ExternalOrderMappingEntity>> GetByExternalOrderIdAsync(Guid externalOrderId, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalOrderMappingEntity>> GetByExternalOrderCodeAsync(string externalOrderCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// LIS visit ids are long here, whereas the other mapping managers key LIS entities by int.
    /// </summary>
    Task<Result<Entities.ExternalOrderMappingEntity>> GetByLisVisitIdAsync(long lisVisitId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A second LIS-side key, the visit's HIS code string, for callers holding that code instead of
    /// the numeric id.
    /// </summary>
    Task<Result<Entities.ExternalOrderMappingEntity>> GetByLisVisitHisCodeAsync(string lisVisitHisCode, CancellationToken cancellationToken = default);
}
