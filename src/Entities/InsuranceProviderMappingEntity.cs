/*
 * Fully audited, multi-tenant entity that links an external insurance provider, by Guid id and
 * code, to an integer LIS insurance company id. Instances are built through Create, which copies
 * the three values and takes the entity Id from the args.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class InsuranceProviderMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; it can be assigned only within this assembly.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalInsuranceProviderId { get; internal set; }
    public String ExternalInsuranceProviderCode { get; internal set; }
    
    public Int32 LisInsuranceCompanyId { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so every value keeps its default.
    /// </summary>
    private InsuranceProviderMappingEntity()
    {
        
    }
    
    private InsuranceProviderMappingEntity(CreateInsuranceProviderMappingArgs args) : base(args.Id)
    {
       ExternalInsuranceProviderId = args.ExternalInsuranceProviderId;
       ExternalInsuranceProviderCode = args.ExternalInsuranceProviderCode;
       LisInsuranceCompanyId = args.LisInsuranceCompanyId;
    }
    
    public static InsuranceProviderMappingEntity Create(CreateInsuranceProviderMappingArgs args) => new( args);

    /// <summary>
    /// Null fields in args keep the current values, so a call with only a new code leaves both ids
    /// as they were.
    /// </summary>
    public void Update(UpdateInsuranceProviderMappingArgs args)
    {
        if (args.ExternalInsuranceProviderId.HasValue) ExternalInsuranceProviderId = args.ExternalInsuranceProviderId.Value;
        if (args.ExternalInsuranceProviderCode != null) ExternalInsuranceProviderCode = args.ExternalInsuranceProviderCode;
        if (args.LisInsuranceCompanyId.HasValue) LisInsuranceCompanyId = args.LisInsuranceCompanyId.Value;
    }
}
