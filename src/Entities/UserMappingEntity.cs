/*
 * Fully audited, multi-tenant entity that links an external user, by Guid id and code, to an
 * integer LIS user id. Instances are built through Create, which takes the entity Id from the
 * args.
 */
using System;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace GARDENOR.LIS.AntiCorruption.Entities;

public class UserMappingEntity : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// Neither Create nor Update sets TenantId; only this assembly can assign it.
    /// </summary>
    public Guid? TenantId { get; internal set; }
       
    public Guid ExternalUserId { get; internal set; }
    public String ExternalUserCode { get; internal set; }
    
    public Int32 LisUserId { get; internal set; }
    
    /// <summary>
    /// Private parameterless constructor; it sets nothing, so values keep their defaults.
    /// </summary>
    private UserMappingEntity()
    {
        
    }
    
    private UserMappingEntity(CreateUserMappingArgs args) : base(args.Id)
    {
       ExternalUserId = args.ExternalUserId;
       ExternalUserCode = args.ExternalUserCode;
       LisUserId = args.LisUserId;
    }
    
    public static UserMappingEntity Create(CreateUserMappingArgs args) => new( args);

    /// <summary>
    /// A null field in args keeps the current value, so this cannot clear the code.
    /// </summary>
    public void Update(UpdateUserMappingArgs args)
    {
        if (args.ExternalUserId.HasValue) ExternalUserId = args.ExternalUserId.Value;
        if (args.ExternalUserCode != null) ExternalUserCode = args.ExternalUserCode;
        if (args.LisUserId.HasValue) LisUserId = args.LisUserId.Value;
    }
}
