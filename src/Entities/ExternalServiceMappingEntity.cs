/*
 * Fully audited, multi-tenant entity that links an external service, by Guid id and code, to a LIS
 * analysis. The analysis is held as an integer id plus a string code. Create copies all four
 * values and the entity Id from the args.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class ExternalServiceMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; only this assembly can assign it.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalServiceId { get; internal set; }
    public String ExternalServiceCode { get; internal set; }
    
    public Int32 LisAnalysisId { get; internal set; }
    public String LisAnalysisHisCode { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so values keep their defaults.
    /// </summary>
    private ExternalServiceMappingEntity()
    {
        
    }
    
    private ExternalServiceMappingEntity(CreateExternalServiceMappingArgs args) : base(args.Id)
    {
       ExternalServiceId = args.ExternalServiceId;
       ExternalServiceCode = args.ExternalServiceCode;
       LisAnalysisId = args.LisAnalysisId;
       LisAnalysisHisCode = args.LisAnalysisHisCode;
    }
    
    public static ExternalServiceMappingEntity Create(CreateExternalServiceMappingArgs args) => new( args);

    /// <summary>
    /// Partial update: a field changes only when args give it a non-null value, so the ids and
    /// codes cannot be cleared to null here.
    /// </summary>
    public void Update(UpdateExternalServiceMappingArgs args)
    {
        if (args.ExternalServiceId.HasValue) ExternalServiceId = args.ExternalServiceId.Value;
        if (args.ExternalServiceCode != null) ExternalServiceCode = args.ExternalServiceCode;
        if (args.LisAnalysisId.HasValue) LisAnalysisId = args.LisAnalysisId.Value;
        if (args.LisAnalysisHisCode != null) LisAnalysisHisCode = args.LisAnalysisHisCode;
    }
}
