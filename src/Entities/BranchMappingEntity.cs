/*
 * Fully audited, multi-tenant entity that links an external branch, by Guid id and code, to an
 * integer LIS branch id. Instances come only from Create, which copies the args and takes its
 * entity Id from them.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class BranchMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; it can be assigned only within this assembly.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalBranchId { get; internal set; }
    public String ExternalBranchCode { get; internal set; }
    
    public Int32 LisBranchId { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so every value keeps its default.
    /// </summary>
    private BranchMappingEntity()
    {
        
    }
    
    private BranchMappingEntity(CreateBranchMappingArgs args) : base(args.Id)
    {
       ExternalBranchId = args.ExternalBranchId;
       ExternalBranchCode = args.ExternalBranchCode;
       LisBranchId = args.LisBranchId;
    }
    
    public static BranchMappingEntity Create(CreateBranchMappingArgs args) => new( args);

    /// <summary>
    /// A null field in args keeps the current value, so this cannot clear a field.
    /// </summary>
    public void Update(UpdateBranchMappingArgs args)
    {
        if (args.ExternalBranchId.HasValue) ExternalBranchId = args.ExternalBranchId.Value;
        if (args.ExternalBranchCode != null) ExternalBranchCode = args.ExternalBranchCode;
        if (args.LisBranchId.HasValue) LisBranchId = args.LisBranchId.Value;
    }
}
