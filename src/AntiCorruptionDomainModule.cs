/*
 * Declares the anti-corruption domain module for the ABP module system. Its DependsOn list makes
 * ABP load the DDD domain module, this layer's shared module and the common, entity service, web
 * core, service contracts and modern core modules before this one.
 */
using CureMedLISv2.Core.WebCore;
using CureMedLISv2.Data.EntityService;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using GARDENOR.Common.ServiceContracts;
using GARDENOR.Core.Modern;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.Data.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;
using Volo.Abp.Threading;
using Microsoft.Extensions.Configuration;

namespace GARDENOR.LIS.AntiCorruption;

[DependsOn(
    typeof(AbpDddDomainModule),
    typeof(AntiCorruptionDomainSharedModule),
    typeof(CureMedLISv2.Common.CommonModule),
    typeof(CureMedLISv2.Data.EntityService.EntityServiceModule),
    typeof(CureMedLISv2.Core.WebCore.WebCoreModule),
    typeof(GARDENOR.Common.ServiceContracts.GARDENORCommonServiceContractsModule),
    typeof(GARDENOR.Core.Modern.GARDENORCoreModernModule)
)]
public class AntiCorruptionDomainModule : AbpModule
{
    /// <summary>
    /// This override is empty, so the module adds no service registrations of its own.
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
    }
}
