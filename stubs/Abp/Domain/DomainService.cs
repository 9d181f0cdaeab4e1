// Stand-in for Volo.Abp.Ddd.Domain's DomainService (not served by the package registry): abstract and
// transient, so ABP Core's conventions register each manager under its own I<ClassName> interface.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Domain.Services;

public abstract class DomainService : ITransientDependency
{
}
