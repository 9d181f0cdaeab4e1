// Stand-in for Volo.Abp.EntityFrameworkCore's AddAbpDbContext (not served by the package registry):
// registers the context one per scope on SQLite, with the connection string of its
// [ConnectionStringName] for the current tenant (the tenant's own string of that name or its
// "Default", else the configuration's ConnectionStrings of that name or "Default"), and, when asked,
// an EF Core IRepository<TEntity, TKey> for every DbSet entity of the context.
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Microsoft.Extensions.DependencyInjection;

public class AbpDbContextRegistrationOptions
{
    public bool RegisterDefaultRepositories { get; private set; }

    /// <summary>
    /// Registers a repository per DbSet entity. This stand-in has no aggregate roots, so every entity
    /// gets one whether or not includeAllEntities is set.
    /// </summary>
    public AbpDbContextRegistrationOptions AddDefaultRepositories(bool includeAllEntities = false)
    {
        RegisterDefaultRepositories = true;
        return this;
    }
}

public static class AbpEfCoreServiceCollectionExtensions
{
    public static IServiceCollection AddAbpDbContext<TDbContext>(
        this IServiceCollection services,
        Action<AbpDbContextRegistrationOptions> optionsBuilder = null)
        where TDbContext : AbpDbContext<TDbContext>
    {
        var options = new AbpDbContextRegistrationOptions();
        optionsBuilder?.Invoke(options);

        services.TryAddScoped<ScopeUnitOfWork>();
        services.TryAddScoped(CreateDbContext<TDbContext>);

        if (options.RegisterDefaultRepositories)
        {
            foreach (var (entityType, keyType) in GetEntityTypes(typeof(TDbContext)))
            {
                services.TryAddTransient(
                    typeof(IRepository<,>).MakeGenericType(entityType, keyType),
                    typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, keyType));
            }
        }

        return services;
    }

    private static TDbContext CreateDbContext<TDbContext>(IServiceProvider serviceProvider)
        where TDbContext : AbpDbContext<TDbContext>
    {
        var currentTenant = serviceProvider.GetRequiredService<ICurrentTenant>();
        var connectionStringName = ConnectionStringNameAttribute.GetConnStringName(typeof(TDbContext));
        var connectionString = ResolveConnectionString(serviceProvider, connectionStringName, currentTenant.Id);

        var dbContextOptions = new DbContextOptionsBuilder<TDbContext>()
            .UseSqlite(connectionString)
            .Options;

        var dbContext = ActivatorUtilities.CreateInstance<TDbContext>(serviceProvider, dbContextOptions);
        dbContext.CurrentTenant = currentTenant;
        serviceProvider.GetService<ScopeUnitOfWork>()?.Add(dbContext);

        return dbContext;
    }

    private static string ResolveConnectionString(IServiceProvider serviceProvider, string name, Guid? tenantId)
    {
        if (tenantId.HasValue)
        {
            var tenant = serviceProvider.GetService<ITenantStore>()?.Find(tenantId.Value);
            var own = FirstNonEmpty(tenant?.ConnectionStrings, name);
            if (own != null)
            {
                return own;
            }
        }

        var configuration = serviceProvider.GetService<IConfiguration>();
        var fromConfiguration = configuration == null
            ? null
            : NonEmpty(configuration.GetConnectionString(name))
              ?? NonEmpty(configuration.GetConnectionString(ConnectionStringNameAttribute.DefaultName));

        return fromConfiguration ?? throw new InvalidOperationException(
            $"No connection string named '{name}' or '{ConnectionStringNameAttribute.DefaultName}' for the current tenant or in the configuration's ConnectionStrings.");
    }

    private static string FirstNonEmpty(Dictionary<string, string> connectionStrings, string name)
    {
        if (connectionStrings == null)
        {
            return null;
        }

        connectionStrings.TryGetValue(name, out var named);
        connectionStrings.TryGetValue(ConnectionStringNameAttribute.DefaultName, out var fallback);
        return NonEmpty(named) ?? NonEmpty(fallback);
    }

    private static string NonEmpty(string value) => string.IsNullOrWhiteSpace(value) ? null : value;

    // The context's DbSet<TEntity> properties, each with the type of the entity's Id as its key.
    private static IEnumerable<(Type EntityType, Type KeyType)> GetEntityTypes(Type dbContextType)
    {
        foreach (var property in dbContextType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var type = property.PropertyType;
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(DbSet<>))
            {
                continue;
            }

            var entityType = type.GetGenericArguments()[0];
            var keyType = entityType.GetProperty("Id")?.PropertyType;
            if (keyType != null)
            {
                yield return (entityType, keyType);
            }
        }
    }
}
