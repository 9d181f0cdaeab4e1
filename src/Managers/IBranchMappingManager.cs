/*
 * Contract for storing links between external branches and LIS branches. It offers create, read,
 * update and delete by mapping Guid, plus lookups by external branch Guid, external branch code or
 * LIS branch id. Each single-entity call returns a Result, while the queryable is handed back
 * directly for callers to compose.
 */
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using Volo.Abp.Guids;
using FluentResults;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// IBranchMappingManager interface.
/// </summary>
public interface IBranchMappingManager
{
    Task<Result<Entities.BranchMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<Entities.BranchMappingEntity>> CreateAsync(CreateBranchMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result<Entities.BranchMappingEntity>> UpdateAsync(Guid id, UpdateBranchMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IQueryable<Entities.BranchMappingEntity>> GetQueryableAsync();
    Task<Result<Entities.BranchMappingEntity>> GetByExternalBranchIdAsync(Guid externalBranchId, CancellationToken cancellationToken = default);
    Task<Result<Entities.BranchMappingEntity>> GetByExternalBranchCodeAsync(string externalBranchCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// LIS branch ids are int, while the external side is keyed by Guid or code.
    /// </summary>
    Task<Result<Entities.BranchMappingEntity>> GetByLisBranchIdAsync(int lisBranchId, CancellationToken cancellationToken = default);
}
