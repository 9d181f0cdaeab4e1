using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace GARDENOR.LIS.AntiCorruption;

/// <summary>
/// Registers what the module's localization needs: the string localizers that read
/// Localization/AntiCorruptionResource.resx (IStringLocalizer&lt;AntiCorruptionResource&gt;).
/// </summary>
public class AntiCorruptionDomainSharedModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddLocalization();
    }
}
