// Stand-in for Volo.Abp.Ddd.Domain's module (not served by the package registry): an empty module.
// The stand-in services of this assembly (current tenant, tenant store, data seeder, guid
// generator) are registered by ABP Core's conventions when this assembly's modules load.
using Volo.Abp.Modularity;

namespace Volo.Abp.Domain;

public class AbpDddDomainModule : AbpModule
{
}
