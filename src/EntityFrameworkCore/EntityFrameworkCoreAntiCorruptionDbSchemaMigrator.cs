using System.Threading.Tasks;
using GARDENOR.LIS.AntiCorruption.Data;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;

/// <summary>
/// Creates the current tenant's mapping tables when its database has none yet.
/// </summary>
public class EntityFrameworkCoreAntiCorruptionDbSchemaMigrator : IAntiCorruptionDbSchemaMigrator, ITransientDependency
{
    private readonly IServiceScopeFactory _scopeFactory;

    public EntityFrameworkCoreAntiCorruptionDbSchemaMigrator(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task MigrateAsync()
    {
        // A context from a new scope takes the connection string of the tenant current now, not
        // that of a context the caller's scope may already hold.
        await using var scope = _scopeFactory.CreateAsyncScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<AntiCorruptionDbContext>();

        // EnsureCreated leaves a database that already has tables as it is.
        await dbContext.Database.EnsureCreatedAsync();
    }
}
