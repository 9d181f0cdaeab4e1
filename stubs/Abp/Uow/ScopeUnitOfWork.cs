// Part of the Volo.Abp.Uow stand-in (not served by the package registry), internal to the stubs:
// the DbContexts made in one DI scope, so the data seeder can save them when its separate unit of
// work (its scope) ends. Registered one per scope by AddAbpDbContext.
using Microsoft.EntityFrameworkCore;

namespace Volo.Abp.Uow;

internal sealed class ScopeUnitOfWork
{
    private readonly List<DbContext> _dbContexts = new();

    public void Add(DbContext dbContext)
    {
        _dbContexts.Add(dbContext);
    }

    public async Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        foreach (var dbContext in _dbContexts)
        {
            await dbContext.SaveChangesAsync(cancellationToken);
        }
    }
}
