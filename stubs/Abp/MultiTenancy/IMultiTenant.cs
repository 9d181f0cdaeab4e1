// Stand-in for Volo.Abp.MultiTenancy's IMultiTenant (not served by the package registry): an entity
// that belongs to a tenant (null TenantId: the host).
namespace Volo.Abp.MultiTenancy;

public interface IMultiTenant
{
    Guid? TenantId { get; }
}
