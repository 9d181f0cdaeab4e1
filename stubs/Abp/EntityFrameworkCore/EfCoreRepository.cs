// Stand-in for Volo.Abp.EntityFrameworkCore's EfCoreRepository (not served by the package registry):
// IRepository<TEntity, TKey> on the scope's DbContext. Writes are tracked, and saved at once when
// autoSave is true, otherwise when the caller saves the context.
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.EntityFrameworkCore;

public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>
    where TDbContext : DbContext
    where TEntity : class
{
    private readonly TDbContext _dbContext;
    private readonly ICurrentTenant _currentTenant;

    public EfCoreRepository(TDbContext dbContext, ICurrentTenant currentTenant)
    {
        _dbContext = dbContext;
        _currentTenant = currentTenant;
    }

    private DbSet<TEntity> DbSet => _dbContext.Set<TEntity>();

    /// <summary>
    /// Looks among the tracked rows first, then in the database (the tenant filter applies there).
    /// The entities have no navigations, so includeDetails loads nothing more.
    /// </summary>
    public async Task<TEntity> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
    {
        var entity = await DbSet.FindAsync(new object[] { id }, cancellationToken);
        if (entity == null || _dbContext.Entry(entity).State == EntityState.Deleted)
        {
            return null;
        }

        // A tracked row of another tenant is not visible to this one.
        if (entity is IMultiTenant multiTenant && multiTenant.TenantId != _currentTenant.Id)
        {
            return null;
        }

        return entity;
    }

    public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        await DbSet.AddAsync(entity, cancellationToken);
        await SaveIfAsync(autoSave, cancellationToken);
        return entity;
    }

    public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        // A tracked entity's changes are found by the change tracker; a detached one is attached.
        if (_dbContext.Entry(entity).State == EntityState.Detached)
        {
            DbSet.Update(entity);
        }

        await SaveIfAsync(autoSave, cancellationToken);
        return entity;
    }

    public async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
    {
        DbSet.Remove(entity);
        await SaveIfAsync(autoSave, cancellationToken);
    }

    public Task<IQueryable<TEntity>> GetQueryableAsync()
    {
        return Task.FromResult<IQueryable<TEntity>>(DbSet);
    }

    private async Task SaveIfAsync(bool autoSave, CancellationToken cancellationToken)
    {
        if (autoSave)
        {
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
    }
}
