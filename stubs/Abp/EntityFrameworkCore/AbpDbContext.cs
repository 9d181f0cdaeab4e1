// Stand-in for Volo.Abp.EntityFrameworkCore's AbpDbContext<TDbContext> (not served by the package
// registry): a DbContext that stamps new IMultiTenant rows with the current tenant's id and shows
// each query only the current tenant's rows (the host's rows when there is no tenant).
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.EntityFrameworkCore;

public abstract class AbpDbContext<TDbContext> : DbContext
    where TDbContext : DbContext
{
    private static readonly MethodInfo AddTenantFilterMethod = typeof(AbpDbContext<TDbContext>)
        .GetMethod(nameof(AddTenantFilter), BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>Set by AddAbpDbContext's registration; null for a context built by hand (host).</summary>
    internal ICurrentTenant CurrentTenant { get; set; }

    /// <summary>Read by the query filter on each query, so a tenant change is seen at once.</summary>
    protected Guid? CurrentTenantId => CurrentTenant?.Id;

    protected AbpDbContext(DbContextOptions<TDbContext> options)
        : base(options)
    {
        ChangeTracker.Tracked += SetTenantIdOfNewEntity;
    }

    /// <summary>
    /// Derived contexts call this first; their DbSet entities are in the model by then.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
        {
            if (entityType.BaseType == null
                && !entityType.IsOwned()
                && typeof(IMultiTenant).IsAssignableFrom(entityType.ClrType))
            {
                AddTenantFilterMethod.MakeGenericMethod(entityType.ClrType).Invoke(this, new object[] { modelBuilder });
            }
        }
    }

    private void AddTenantFilter<TEntity>(ModelBuilder modelBuilder)
        where TEntity : class
    {
        modelBuilder.Entity<TEntity>()
            .HasQueryFilter(e => EF.Property<Guid?>(e, nameof(IMultiTenant.TenantId)) == CurrentTenantId);
    }

    // The entities' TenantId setter is not reachable from here, so the value goes through the entry.
    private void SetTenantIdOfNewEntity(object sender, EntityTrackedEventArgs e)
    {
        if (e.FromQuery
            || e.Entry.State != EntityState.Added
            || e.Entry.Entity is not IMultiTenant multiTenant
            || multiTenant.TenantId != null
            || CurrentTenantId == null)
        {
            return;
        }

        e.Entry.Property(nameof(IMultiTenant.TenantId)).CurrentValue = CurrentTenantId;
    }
}
