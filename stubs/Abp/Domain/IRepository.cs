// Stand-in for Volo.Abp.Ddd.Domain's IRepository<TEntity, TKey> (not served by the package registry):
// the members the managers call. The EF Core implementation is EfCoreRepository in
// Volo.Abp.EntityFrameworkCore.
namespace Volo.Abp.Domain.Repositories;

public interface IRepository<TEntity, TKey> where TEntity : class
{
    /// <summary>The entity with that id, or null when there is none for the current tenant.</summary>
    Task<TEntity> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

    /// <summary>Tracks the entity as new; writes it at once when autoSave is true.</summary>
    Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

    /// <summary>Tracks the entity as changed; writes it at once when autoSave is true.</summary>
    Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

    /// <summary>Tracks the entity as removed; deletes it at once when autoSave is true.</summary>
    Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

    /// <summary>A deferred, tracking query over the current tenant's rows.</summary>
    Task<IQueryable<TEntity>> GetQueryableAsync();
}
