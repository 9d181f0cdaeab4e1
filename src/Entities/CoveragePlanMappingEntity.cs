/*
 * Fully audited, multi-tenant entity that links an external coverage plan, by Guid id and code, to
 * an integer LIS price plan id. Create is the only way to build one with values, and its Id comes
 * from the args.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class CoveragePlanMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; only code in this assembly can assign it.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalCoveragePlanId { get; internal set; }
    public String ExternalCoveragePlanCode { get; internal set; }
    
    public Int32 LisPricePlanId { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so every value keeps its default.
    /// </summary>
    private CoveragePlanMappingEntity()
    {
        
    }
    
    private CoveragePlanMappingEntity(CreateCoveragePlanMappingArgs args) : base(args.Id)
    {
       ExternalCoveragePlanId = args.ExternalCoveragePlanId;
       ExternalCoveragePlanCode = args.ExternalCoveragePlanCode;
       LisPricePlanId = args.LisPricePlanId;
    }
    
    public static CoveragePlanMappingEntity Create(CreateCoveragePlanMappingArgs args) => new( args);

    /// <summary>
    /// Partial update: each field changes only when args supply a non-null value, so none can be
    /// reset to null here.
    /// </summary>
    public void Update(UpdateCoveragePlanMappingArgs args)
    {
        if (args.ExternalCoveragePlanId.HasValue) ExternalCoveragePlanId = args.ExternalCoveragePlanId.Value;
        if (args.ExternalCoveragePlanCode != null) ExternalCoveragePlanCode = args.ExternalCoveragePlanCode;
        if (args.LisPricePlanId.HasValue) LisPricePlanId = args.LisPricePlanId.Value;
    }
}
