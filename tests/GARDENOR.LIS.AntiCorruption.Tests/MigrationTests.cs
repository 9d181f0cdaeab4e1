/*
 * Tests the migration service over tenants read from the `Tenants` settings, some sharing a
 * database, one with its own and one with none. The first test swaps in a migrator and a seeder
 * that only record each call into a shared singleton list. This makes the order and the tenant of
 * every step comparable to a fixed expected sequence. The second test uses the EF Core module as
 * configured and shows that mapping rows written under one tenant stay hidden from another tenant
 * on the same database file.
 */
using GARDENOR.LIS.AntiCorruption.Data;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Data;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class MigrationTests
{
    /// <summary>
    /// The ids are fixed so the expected step strings can be written out in advance.
    /// </summary>
    private static readonly Guid A = new("00000000-0000-0000-0000-00000000000a");
    private static readonly Guid B = new("00000000-0000-0000-0000-00000000000b");
    private static readonly Guid C = new("00000000-0000-0000-0000-00000000000c");
    private static readonly Guid D = new("00000000-0000-0000-0000-00000000000d");
    private static readonly Guid Unknown = new("00000000-0000-0000-0000-0000000000ff");

    // A and B share one database, C has its own, D has none and so shares the host's.
    private static Dictionary<string, string?> Tenants() => new()
    {
        ["Tenants:0:Id"] = $"{A}", ["Tenants:0:Name"] = "a", ["Tenants:0:ConnectionStrings:Default"] = "Data Source={folder}/shared.db",
        ["Tenants:1:Id"] = $"{B}", ["Tenants:1:Name"] = "b", ["Tenants:1:ConnectionStrings:Default"] = "Data Source={folder}/shared.db",
        ["Tenants:2:Id"] = $"{C}", ["Tenants:2:Name"] = "c", ["Tenants:2:ConnectionStrings:Default"] = "Data Source={folder}/c.db",
        ["Tenants:3:Id"] = $"{D}", ["Tenants:3:Name"] = "d",
    };

    [Fact]
    public async Task Host_and_each_found_tenant_are_migrated_and_seeded_a_shared_database_once_unknown_ids_skipped()
    {
        // `RecordingModule` adds the recording migrator and seeder on top of the EF Core module.
        await using var app = await TestApplication.StartAsync<RecordingModule>(Tenants());

        // The list holds an unknown id and a second copy of A, so the test can show that both are
        // skipped.
        await app.Get<AntiCorruptionDbMigrationService>().MigrateAsync([A, Unknown, B, C, A, D]);

        // The trace runs as follows. The host migrates and seeds with an empty tenant id. A
        // migrates and seeds. The unknown id adds nothing. B only seeds, because its database was
        // already migrated with A. C migrates and seeds. The repeated A adds nothing. D only
        // seeds, because it uses the host's database.
        Assert.Equal(
            new[] { "migrate ", "seed ", $"migrate {A}", $"seed {A}", $"seed {B}", $"migrate {C}", $"seed {C}", $"seed {D}" },
            app.Get<Steps>().All);
        // D makes no file of its own, so only three database files exist.
        Assert.Equal(new[] { "c.db", "host.db", "shared.db" }, Directory.GetFiles(app.Folder, "*.db").Select(f => Path.GetFileName(f)).Order());
        foreach (var file in new[] { "c.db", "host.db", "shared.db" })
        {
            using var connection = new SqliteConnection($"Data Source={Path.Combine(app.Folder, file)};Mode=ReadOnly");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'Acl%Mappings'";
            // Each file is expected to hold eight tables whose names match the `Acl…Mappings`
            // pattern.
            Assert.Equal(8L, command.ExecuteScalar());
        }
    }

    [Fact]
    public async Task Mappings_written_under_one_tenant_are_not_seen_under_another_sharing_its_database()
    {
        await using var app = await TestApplication.StartAsync(Tenants());
        await app.Get<AntiCorruptionDbMigrationService>().MigrateAsync([A, B]);
        var currentTenant = app.Get<ICurrentTenant>();

        using (currentTenant.Change(A))
        {
            var manager = app.Get<IBranchMappingManager>();
            // The mapping is created under tenant A and saved explicitly, as the caller's unit of
            // work would do.
            var id = (await manager.CreateAsync(new() { Id = Guid.NewGuid(), ExternalBranchCode = "C1", LisBranchId = 1 })).Value.Id;
            await app.SaveAsync();
            Assert.True((await manager.GetByExternalBranchCodeAsync("C1")).IsSuccess);

            using (currentTenant.Change(B))
            {
                // B shares A's database file, but neither the code lookup nor the id lookup finds
                // A's row.
                Assert.True((await manager.GetByExternalBranchCodeAsync("C1")).IsFailed);
                Assert.True((await manager.GetAsync(id)).IsFailed);
            }
        }
    }

    /// <summary>Records each schema step (with the tenant current then) and each seed, in order.</summary>
    public sealed class Steps
    {
        /// <summary>
        /// One list, registered as a singleton, is shared by the migrator and the seeder, so their
        /// calls interleave in the true order.
        /// </summary>
        public List<string> All { get; } = new();
    }

    [DependsOn(typeof(AntiCorruptionEntityFrameworkCoreModule))]
    public class RecordingModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<Steps>();
            context.Services.AddTransient<IAntiCorruptionDbSchemaMigrator, RecordingMigrator>();
            context.Services.AddTransient<IDataSeedContributor, RecordingSeeder>();
        }
    }

    public class RecordingMigrator(ICurrentTenant currentTenant, Steps steps) : IAntiCorruptionDbSchemaMigrator
    {
        public Task MigrateAsync()
        {
            // For the host, the tenant id is null, which gives the string `"migrate "` with a
            // trailing space.
            steps.All.Add($"migrate {currentTenant.Id}");
            return Task.CompletedTask;
        }
    }

    public class RecordingSeeder(Steps steps) : IDataSeedContributor
    {
        public Task SeedAsync(DataSeedContext context)
        {
            steps.All.Add($"seed {context.TenantId}");
            return Task.CompletedTask;
        }
    }
}
