using CureMedLISv2.Data.EntityService;
using GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Modularity;

namespace GARDENOR.LIS.AntiCorruption.Tests;

/// <summary>
/// The host's part for a test: an ABP application with the module's EF Core module, the stand-ins,
/// telemetry off and the mapping database on a SQLite file in a temporary folder; services come from
/// one scope, as within one request.
/// </summary>
public sealed class TestApplication : IAsyncDisposable
{
    private readonly IAbpApplicationWithInternalServiceProvider _application;
    private readonly IServiceScope _scope;

    private TestApplication(IAbpApplicationWithInternalServiceProvider application, string folder)
    {
        _application = application;
        Folder = folder;
        _scope = application.ServiceProvider.CreateScope();
    }

    public string Folder { get; }

    public LisStore Lis => Get<LisStore>();

    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Saves the mapping writes of this scope, as the caller's unit of work does.
    /// </summary>
    public Task SaveAsync() => Get<AntiCorruptionDbContext>().SaveChangesAsync();

    public static Task<TestApplication> StartAsync(Dictionary<string, string?>? settings = null)
        => StartAsync<AntiCorruptionEntityFrameworkCoreModule>(settings);

    /// <summary>
    /// Starts the application and creates the host's mapping tables.
    /// </summary>
    public static async Task<TestApplication> StartMigratedAsync(Dictionary<string, string?>? settings = null)
    {
        var app = await StartAsync(settings);
        await app.Get<GARDENOR.LIS.AntiCorruption.Data.AntiCorruptionDbMigrationService>().MigrateAsync(new List<Guid>());
        return app;
    }

    public static async Task<TestApplication> StartAsync<TModule>(Dictionary<string, string?>? settings = null)
        where TModule : IAbpModule
    {
        var folder = Directory.CreateTempSubdirectory("acl-test-").FullName;
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Abp:Telemetry:IsEnabled"] = "false",
                ["ConnectionStrings:Default"] = $"Data Source={Path.Combine(folder, "host.db")}"
            })
            .AddInMemoryCollection(settings?.ToDictionary(x => x.Key, x => x.Value?.Replace("{folder}", folder)) ?? new())
            .Build();

        var application = await AbpApplicationFactory.CreateAsync<TModule>(options => options.Services.ReplaceConfiguration(configuration));
        await application.InitializeAsync();
        return new TestApplication(application, folder);
    }

    public async ValueTask DisposeAsync()
    {
        _scope.Dispose();
        await _application.ShutdownAsync();
        _application.Dispose();
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}
