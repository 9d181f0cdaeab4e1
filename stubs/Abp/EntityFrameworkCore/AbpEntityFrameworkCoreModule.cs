// Stand-in for Volo.Abp.EntityFrameworkCore's module (not served by the package registry): an
// AbpModule to depend on; contexts are registered with services.AddAbpDbContext<TDbContext>().
using Volo.Abp.Domain;
using Volo.Abp.Modularity;

namespace Volo.Abp.EntityFrameworkCore;

[DependsOn(typeof(AbpDddDomainModule))]
public class AbpEntityFrameworkCoreModule : AbpModule
{
}
