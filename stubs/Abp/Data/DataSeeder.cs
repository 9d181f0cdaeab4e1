// Stand-in for Volo.Abp.Data's data seeding (not served by the package registry): IDataSeeder runs
// every registered IDataSeedContributor for one tenant in a scope of its own, then saves what the
// contributors left tracked in that scope's DbContexts (the separate unit of work).
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Volo.Abp.Data;

public class DataSeedContext
{
    /// <summary>The tenant being seeded; null for the host.</summary>
    public Guid? TenantId { get; }

    public DataSeedContext(Guid? tenantId)
    {
        TenantId = tenantId;
    }
}

/// <summary>
/// One seed step. Register it in the container under this interface (a class named
/// ...DataSeedContributor and marked ITransientDependency is by ABP Core's conventions).
/// </summary>
public interface IDataSeedContributor
{
    Task SeedAsync(DataSeedContext context);
}

public interface IDataSeeder
{
    Task SeedInSeparateUowAsync(Guid? tenantId, AbpUnitOfWorkOptions options);
}

public class DataSeeder : IDataSeeder, ITransientDependency
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ICurrentTenant _currentTenant;

    public DataSeeder(IServiceScopeFactory scopeFactory, ICurrentTenant currentTenant)
    {
        _scopeFactory = scopeFactory;
        _currentTenant = currentTenant;
    }

    /// <summary>
    /// The tenant is changed before the contributors are resolved, so the contexts they get use
    /// that tenant's connection string. Transactions are not modelled: each context is saved once
    /// when all contributors have run.
    /// </summary>
    public async Task SeedInSeparateUowAsync(Guid? tenantId, AbpUnitOfWorkOptions options)
    {
        using (_currentTenant.Change(tenantId))
        {
            await using var scope = _scopeFactory.CreateAsyncScope();

            var context = new DataSeedContext(tenantId);
            foreach (var contributor in scope.ServiceProvider.GetServices<IDataSeedContributor>())
            {
                await contributor.SeedAsync(context);
            }

            var unitOfWork = scope.ServiceProvider.GetService<ScopeUnitOfWork>();
            if (unitOfWork != null)
            {
                await unitOfWork.SaveChangesAsync();
            }
        }
    }
}
