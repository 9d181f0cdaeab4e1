// Stand-in for Volo.Abp.Guids (not served by the package registry): IGuidGenerator.Create() gives a
// new Guid each call.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Guids;

public interface IGuidGenerator
{
    Guid Create();
}

public class SimpleGuidGenerator : IGuidGenerator, ISingletonDependency
{
    public Guid Create()
    {
        return Guid.NewGuid();
    }
}
