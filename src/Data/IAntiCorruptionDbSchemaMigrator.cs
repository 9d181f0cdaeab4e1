/*
 * Contract for applying the anti-corruption database schema migrations.
 */
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Data;

public interface IAntiCorruptionDbSchemaMigrator
{
    Task MigrateAsync();
}
