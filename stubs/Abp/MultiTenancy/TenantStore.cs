// Stand-in for Volo.Abp.MultiTenancy's tenant store (not served by the package registry):
// ITenantStore reads the configuration's "Tenants" list, each item with Id, Name and
// ConnectionStrings (name -> connection string), e.g. Tenants:0:ConnectionStrings:Default.
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.MultiTenancy;

public class TenantConfiguration
{
    public Guid Id { get; }

    public string Name { get; }

    /// <summary>The tenant's own connection strings by name; empty when it shares the host's.</summary>
    public Dictionary<string, string> ConnectionStrings { get; } = new(StringComparer.OrdinalIgnoreCase);

    public TenantConfiguration(Guid id, string name)
    {
        Id = id;
        Name = name;
    }

    // The store builds a new object on each lookup; two lookups of one tenant are the same tenant.
    public override bool Equals(object obj) => obj is TenantConfiguration other && other.Id == Id;

    public override int GetHashCode() => Id.GetHashCode();
}

public interface ITenantStore
{
    /// <summary>The tenant with that id, or null when the configuration lists none.</summary>
    Task<TenantConfiguration> FindAsync(Guid id);

    TenantConfiguration Find(Guid id);
}

public class DefaultTenantStore : ITenantStore, ITransientDependency
{
    private readonly IConfiguration _configuration;

    public DefaultTenantStore(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public Task<TenantConfiguration> FindAsync(Guid id)
    {
        return Task.FromResult(Find(id));
    }

    public TenantConfiguration Find(Guid id)
    {
        foreach (var item in _configuration.GetSection("Tenants").GetChildren())
        {
            if (!Guid.TryParse(item["Id"], out var itemId) || itemId != id)
            {
                continue;
            }

            var tenant = new TenantConfiguration(itemId, item["Name"]);
            foreach (var connectionString in item.GetSection("ConnectionStrings").GetChildren())
            {
                if (!string.IsNullOrWhiteSpace(connectionString.Value))
                {
                    tenant.ConnectionStrings[connectionString.Key] = connectionString.Value;
                }
            }

            return tenant;
        }

        return null;
    }
}
