// Stand-in for Volo.Abp.Ddd.Domain's FullAuditedEntity<TKey> (not served by the package registry):
// only the id and the two constructors the entities use.
namespace Volo.Abp.Domain.Entities.Auditing;

public abstract class FullAuditedEntity<TKey>
{
    public TKey Id { get; protected set; }

    protected FullAuditedEntity()
    {
    }

    protected FullAuditedEntity(TKey id)
    {
        Id = id;
    }
}
