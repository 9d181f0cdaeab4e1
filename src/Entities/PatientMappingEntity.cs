/*
 * Fully audited, multi-tenant entity that links an external patient, by Guid id and code, to a LIS
 * patient. The patient is held as an integer id plus a string code. Create copies all four values
 * and takes the entity Id from the args.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class PatientMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; only this assembly can assign it.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalPatientId { get; internal set; }
    public String ExternalPatientCode { get; internal set; }
    
    public Int32 LisPatientId { get; internal set; }
    public String LisPatientHisCode { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so values keep their defaults.
    /// </summary>
    private PatientMappingEntity()
    {
        
    }
    
    private PatientMappingEntity(CreatePatientMappingArgs args) : base(args.Id)
    {
       ExternalPatientId = args.ExternalPatientId;
       ExternalPatientCode = args.ExternalPatientCode;
       LisPatientId = args.LisPatientId;
       LisPatientHisCode = args.LisPatientHisCode;
    }
    
    public static PatientMappingEntity Create(CreatePatientMappingArgs args) => new( args);

    /// <summary>
    /// Each field is overwritten only when args supply a non-null value; this method cannot set a
    /// field back to null.
    /// </summary>
    public void Update(UpdatePatientMappingArgs args)
    {
        if (args.ExternalPatientId.HasValue) ExternalPatientId = args.ExternalPatientId.Value;
        if (args.ExternalPatientCode != null) ExternalPatientCode = args.ExternalPatientCode;
        if (args.LisPatientId.HasValue) LisPatientId = args.LisPatientId.Value;
        if (args.LisPatientHisCode != null) LisPatientHisCode = args.LisPatientHisCode;
    }
}
