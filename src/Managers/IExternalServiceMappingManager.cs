/*
 * Contract for storing links between external services and LIS analyses. It offers create, read,
 * update and delete by mapping Guid, and single lookups by external service Guid or code, LIS
 * analysis id or LIS analysis HIS code. Single-entity calls return FluentResults values.
 */
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using Volo.Abp.Guids;
using FluentResults;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// IExternalServiceMappingManager interface.
/// </summary>
public interface IExternalServiceMappingManager
{
    Task<Result<Entities.ExternalServiceMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalServiceMappingEntity>> CreateAsync(CreateExternalServiceMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalServiceMappingEntity>> UpdateAsync(Guid id, UpdateExternalServiceMappingArgs args, CancellationToken cancellationToken = default);
    /// <summary>
    /// Delete returns a plain Result with no entity, unlike create and update.
    /// </summary>
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IQueryable<Entities.ExternalServiceMappingEntity>> GetQueryableAsync();
    Task<Result<Entities.ExternalServiceMappingEntity>> GetByExternalServiceIdAsync(Guid externalServiceId, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalServiceMappingEntity>> GetByExternalServiceCodeAsync(string externalServiceCode, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalServiceMappingEntity>> GetByLisAnalysisIdAsync(int lisAnalysisId, CancellationToken cancellationToken = default);
    Task<Result<Entities.ExternalServiceMappingEntity>> GetByLisAnalysisHisCodeAsync(string lisAnalysisHisCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// Batch lookup that takes many external service Guids and returns the matching mappings as one
    /// list inside a single Result, instead of one call per Guid.
    /// </summary>
    Task<Result<List<Entities.ExternalServiceMappingEntity>>> GetByExternalServiceIdsAsync(List<Guid> externalServiceIds, CancellationToken cancellationToken = default);
}
