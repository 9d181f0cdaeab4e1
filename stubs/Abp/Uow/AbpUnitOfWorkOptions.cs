// Stand-in for Volo.Abp.Uow's AbpUnitOfWorkOptions (not served by the package registry). There is
// deliberately no IUnitOfWork here: the LIS has its own and files import both namespaces.
using System.Data;

namespace Volo.Abp.Uow;

public class AbpUnitOfWorkOptions
{
    public bool IsTransactional { get; }

    public IsolationLevel? IsolationLevel { get; }

    public AbpUnitOfWorkOptions(bool isTransactional, IsolationLevel? isolationLevel = null)
    {
        IsTransactional = isTransactional;
        IsolationLevel = isolationLevel;
    }
}
