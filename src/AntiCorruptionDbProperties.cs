/*
 * Static settings: a settable table prefix (default Acl), an optional schema (default null) and a
 * fixed connection string name.
 */
namespace GARDENOR.LIS.AntiCorruption;

public static class AntiCorruptionDbProperties
{
    public static string DbTablePrefix { get; set; } = "Acl";

    public static string? DbSchema { get; set; } = null;

    public const string ConnectionStringName = "AntiCorruption";
}
