using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;

/// <summary>
/// Registers the context, one per scope, and a repository for each of its mapping entities; the
/// schema migrator is registered by convention.
/// </summary>
[DependsOn(
    typeof(AntiCorruptionDomainModule),
    typeof(AbpEntityFrameworkCoreModule)
)]
public class AntiCorruptionEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAbpDbContext<AntiCorruptionDbContext>(options =>
        {
            options.AddDefaultRepositories(includeAllEntities: true);
        });
    }
}
