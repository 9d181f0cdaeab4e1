// Stand-in for Volo.Abp.MultiTenancy's ICurrentTenant (not served by the package registry): the
// ambient tenant id (null: the host), changed for the current async flow until the returned
// object is disposed.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.MultiTenancy;

public interface ICurrentTenant
{
    Guid? Id { get; }

    IDisposable Change(Guid? id);
}

public class CurrentTenant : ICurrentTenant, ISingletonDependency
{
    private readonly AsyncLocal<Guid?> _id = new();

    public Guid? Id => _id.Value;

    public IDisposable Change(Guid? id)
    {
        var previous = _id.Value;
        _id.Value = id;
        return new Restore(() => _id.Value = previous);
    }

    private sealed class Restore : IDisposable
    {
        private Action _action;

        public Restore(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            _action?.Invoke();
            _action = null;
        }
    }
}
