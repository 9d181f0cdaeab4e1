/*
 * Transient schema migrator whose migration does nothing and returns an already completed task.
 */
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Data;

public class NullAntiCorruptionDbSchemaMigrator : IAntiCorruptionDbSchemaMigrator, ITransientDependency
{
    public Task MigrateAsync()
    {
        return Task.CompletedTask;
    }
}
