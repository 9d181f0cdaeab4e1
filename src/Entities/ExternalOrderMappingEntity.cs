/*
 * Fully audited, multi-tenant entity that links an external order, by Guid id and code, to a LIS
 * visit. The visit is held as a 64-bit id plus a string code. Create copies all four values and
 * the entity Id from the args.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class ExternalOrderMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; only this assembly can assign it.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalOrderId { get; internal set; }
    public String ExternalOrderCode { get; internal set; }
    
    public Int64 LisVisitId { get; internal set; }
    public String LisVisitHisCode { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so values keep their defaults.
    /// </summary>
    private ExternalOrderMappingEntity()
    {
        
    }
    
    private ExternalOrderMappingEntity(CreateExternalOrderMappingArgs args) : base(args.Id)
    {
       ExternalOrderId = args.ExternalOrderId;
       ExternalOrderCode = args.ExternalOrderCode;
       LisVisitId = args.LisVisitId;
       LisVisitHisCode = args.LisVisitHisCode;
    }
    
    public static ExternalOrderMappingEntity Create(CreateExternalOrderMappingArgs args) => new( args);

    /// <summary>
    /// Each of the four fields is replaced only when args carry a non-null value; with all fields
    /// null, nothing changes.
    /// </summary>
    public void Update(UpdateExternalOrderMappingArgs args)
    {
        if (args.ExternalOrderId.HasValue) ExternalOrderId = args.ExternalOrderId.Value;
        if (args.ExternalOrderCode != null) ExternalOrderCode = args.ExternalOrderCode;
        if (args.LisVisitId.HasValue) LisVisitId = args.LisVisitId.Value;
        if (args.LisVisitHisCode != null) LisVisitHisCode = args.LisVisitHisCode;
    }
}
