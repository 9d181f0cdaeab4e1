using GARDENOR.LIS.AntiCorruption.Entities;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;

namespace GARDENOR.LIS.AntiCorruption.EntityFrameworkCore;

/// <summary>
/// The mapping tables, named with the module's table prefix (e.g. "AclBranchMappings") in its
/// schema. Each row belongs to the tenant current when it was inserted, and queries see only the
/// current tenant's rows.
/// </summary>
[ConnectionStringName(AntiCorruptionDbProperties.ConnectionStringName)]
public class AntiCorruptionDbContext : AbpDbContext<AntiCorruptionDbContext>
{
    public DbSet<BranchMappingEntity> BranchMappings { get; set; }
    public DbSet<CoveragePlanMappingEntity> CoveragePlanMappings { get; set; }
    public DbSet<DoctorMappingEntity> DoctorMappings { get; set; }
    public DbSet<ExternalOrderMappingEntity> ExternalOrderMappings { get; set; }
    public DbSet<ExternalServiceMappingEntity> ExternalServiceMappings { get; set; }
    public DbSet<InsuranceProviderMappingEntity> InsuranceProviderMappings { get; set; }
    public DbSet<PatientMappingEntity> PatientMappings { get; set; }
    public DbSet<UserMappingEntity> UserMappings { get; set; }

    public AntiCorruptionDbContext(DbContextOptions<AntiCorruptionDbContext> options)
        : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base adds the tenant filter to every entity already in the model from the DbSets.
        base.OnModelCreating(builder);

        builder.Entity<BranchMappingEntity>(b => b.ToTable(TableName("BranchMappings"), AntiCorruptionDbProperties.DbSchema));
        builder.Entity<CoveragePlanMappingEntity>(b => b.ToTable(TableName("CoveragePlanMappings"), AntiCorruptionDbProperties.DbSchema));
        builder.Entity<DoctorMappingEntity>(b => b.ToTable(TableName("DoctorMappings"), AntiCorruptionDbProperties.DbSchema));
        builder.Entity<ExternalOrderMappingEntity>(b => b.ToTable(TableName("ExternalOrderMappings"), AntiCorruptionDbProperties.DbSchema));
        builder.Entity<ExternalServiceMappingEntity>(b => b.ToTable(TableName("ExternalServiceMappings"), AntiCorruptionDbProperties.DbSchema));
        builder.Entity<InsuranceProviderMappingEntity>(b => b.ToTable(TableName("InsuranceProviderMappings"), AntiCorruptionDbProperties.DbSchema));
        builder.Entity<PatientMappingEntity>(b => b.ToTable(TableName("PatientMappings"), AntiCorruptionDbProperties.DbSchema));
        builder.Entity<UserMappingEntity>(b => b.ToTable(TableName("UserMappings"), AntiCorruptionDbProperties.DbSchema));
    }

    private static string TableName(string plural) => AntiCorruptionDbProperties.DbTablePrefix + plural;
}
