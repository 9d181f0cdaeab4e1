/*
 * Fully audited, multi-tenant entity that links an external doctor, by Guid id and code, to an
 * integer LIS doctor id. Instances are built through Create, which takes the entity Id from the
 * args.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class DoctorMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; only this assembly can assign it.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalDoctorId { get; internal set; }
    public String ExternalDoctorCode { get; internal set; }
    
    public Int32 LisDoctorId { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so values keep their defaults.
    /// </summary>
    private DoctorMappingEntity()
    {
        
    }
    
    private DoctorMappingEntity(CreateDoctorMappingArgs args) : base(args.Id)
    {
       ExternalDoctorId = args.ExternalDoctorId;
       ExternalDoctorCode = args.ExternalDoctorCode;
       LisDoctorId = args.LisDoctorId;
    }
    
    public static DoctorMappingEntity Create(CreateDoctorMappingArgs args) => new( args);

    /// <summary>
    /// Null fields in args leave the current values unchanged, so clearing a code is not possible
    /// here.
    /// </summary>
    public void Update(UpdateDoctorMappingArgs args)
    {
        if (args.ExternalDoctorId.HasValue) ExternalDoctorId = args.ExternalDoctorId.Value;
        if (args.ExternalDoctorCode != null) ExternalDoctorCode = args.ExternalDoctorCode;
        if (args.LisDoctorId.HasValue) LisDoctorId = args.LisDoctorId.Value;
    }
}
