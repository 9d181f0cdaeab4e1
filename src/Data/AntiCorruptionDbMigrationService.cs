/*
 * Runs this module's database migration, first for the host and then for each listed tenant. All
 * registered schema migrators run and data seeding follows. Tenant ids are resolved through the
 * tenant store, and ids with no configuration are dropped. For each tenant the ambient tenant is
 * switched before migrating and seeding, so the migrators and the seeder work against that tenant.
 * The set of already migrated connection strings is shared across tenants, so tenants on the same
 * databases have their schema migrated only once per call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace GARDENOR.LIS.AntiCorruption.Data;

public class AntiCorruptionDbMigrationService : ITransientDependency
{
    private readonly ILogger<AntiCorruptionDbMigrationService> _logger;
    private readonly IDataSeeder _dataSeeder;
    private readonly IEnumerable<IAntiCorruptionDbSchemaMigrator> _dbSchemaMigrators;
    private readonly ITenantStore _tenantStore;
    private readonly ICurrentTenant _currentTenant;

    public AntiCorruptionDbMigrationService(
        ILogger<AntiCorruptionDbMigrationService> logger,
        IDataSeeder dataSeeder,
        IEnumerable<IAntiCorruptionDbSchemaMigrator> dbSchemaMigrators,
        ITenantStore tenantStore,
        ICurrentTenant currentTenant)
    {
        _logger = logger;
        _dataSeeder = dataSeeder;
        _dbSchemaMigrators = dbSchemaMigrators;
        _tenantStore = tenantStore;
        _currentTenant = currentTenant;
    }

    /// <summary>
    /// Host schema and seed always run first; with an empty list only the host is handled.
    /// </summary>
    public async Task MigrateAsync(List<Guid> tenantIds)
    {
        _logger.LogInformation("Starting AntiCorruption database migration...");

        await MigrateDatabaseSchemaAsync();
        await SeedDataAsync();

        _logger.LogInformation($"AntiCorruption database migration completed successfully.");

        var tenants = new List<TenantConfiguration>();

        foreach (var tenantId in tenantIds)
        {
            var tenant = await _tenantStore.FindAsync(tenantId);
            if (tenant != null)
            {
                // Skips a configuration that is already in the list, so a repeated id yields one
                // pass.
                tenants.AddIfNotContains(tenant);
            }
        }

        // Holds connection string values migrated during this call.
        var migratedDatabaseSchemas = new HashSet<string>();
        foreach (var tenant in tenants)
        {
            // Inside this scope the migrators and the seeder see this tenant; disposing the scope
            // restores the previous one.
            using (_currentTenant.Change(tenant.Id))
            {
                // A tenant with no connection strings of its own skips schema migration but is
                // still seeded.
                if (tenant.ConnectionStrings.Any())
                {
                    var tenantConnectionStrings = tenant.ConnectionStrings
                        .Select(x => x.Value.ToString())
                        .ToList();

                    // Example: after tenant A with {x, y}, tenant B with {x} is skipped; tenant C
                    // with {x, z} is migrated and the set becomes {x, y, z}.
                    if (!migratedDatabaseSchemas.IsSupersetOf(tenantConnectionStrings))
                    {
                        await MigrateDatabaseSchemaAsync(tenant);

                        migratedDatabaseSchemas.AddIfNotContains(tenantConnectionStrings);
                    }
                }

                await SeedDataAsync(tenant);
            }

            _logger.LogInformation($"Successfully completed {tenant.Name} tenant database migrations.");
        }

        _logger.LogInformation("Successfully completed all database migrations.");
        _logger.LogInformation("You can safely end this process...");
    }

    /// <summary>
    /// The tenant argument only shapes the log text; the migrators take no arguments and rely on
    /// the ambient tenant set by the caller.
    /// </summary>
    private async Task MigrateDatabaseSchemaAsync(TenantConfiguration tenant = null)
    {
        _logger.LogInformation( $"Migrating schema for {(tenant == null ? "host" : tenant.Name + " tenant")} database...");

        foreach (var migrator in _dbSchemaMigrators)
        {
            await migrator.MigrateAsync();
        }
    }

    private async Task SeedDataAsync(TenantConfiguration tenant = null)
    {
        _logger.LogInformation($"Executing {(tenant == null ? "host" : tenant.Name + " tenant")} database seed...");

        // Seeds in its own non-transactional unit of work at ReadCommitted isolation; a null
        // tenant id seeds the host.
        await _dataSeeder.SeedInSeparateUowAsync(tenant?.Id, new AbpUnitOfWorkOptions(false, IsolationLevel.ReadCommitted));
    }
}
