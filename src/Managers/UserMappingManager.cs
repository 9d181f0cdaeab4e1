/*
 * Manages records that link an external user's Guid id and string code to an integer LIS user id,
 * reading and queuing writes through one ABP repository. Loads by primary key use FindAsync with
 * details, while lookups by a mapped key build a query with FirstOrDefaultAsync. Both turn a
 * missing row into a failed Result with a localized message that names the key. Created, updated
 * and deleted rows are saved only when the caller's unit of work completes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using FluentResults;
using Microsoft.Extensions.Logging;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class UserMappingManager : DomainService, IUserMappingManager
{
    private readonly IRepository<UserMappingEntity, Guid> _repository;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public UserMappingManager(
        IRepository<UserMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<UserMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Null here is the not-found signal; the repository does not throw for an unknown id.
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<UserMappingEntity>(_localizer["UserMapping:UserMappingNotFoundById", id]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<UserMappingEntity>> CreateAsync(CreateUserMappingArgs args, CancellationToken cancellationToken = default)
    {
        // The factory owns construction and any checks on args; its exceptions are not converted
        // into a failed Result.
        var entity = UserMappingEntity.Create(args);

        // autoSave false defers the insert, so any value the database generates is not available
        // until the unit of work saves.
        await _repository.InsertAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result<UserMappingEntity>> UpdateAsync(Guid id, UpdateUserMappingArgs args, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<UserMappingEntity>(_localizer["UserMapping:UserMappingNotFoundById", id]);
        }

        entity.Update(args);

        // Marks the already-changed tracked entity as modified; the write itself waits for the
        // unit of work.
        await _repository.UpdateAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail(_localizer["UserMapping:UserMappingNotFoundById", id]);
        }

        await _repository.DeleteAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok();
    }

    public async Task<IQueryable<UserMappingEntity>> GetQueryableAsync()
    {
        // Hands back a query that has not executed, so filtering and running it are up to the
        // caller.
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<UserMappingEntity>> GetByExternalUserIdAsync(Guid externalUserId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        // With no ordering, duplicate external ids leave the returned row unspecified; rows added
        // earlier in the same unit of work are not seen until they are saved.
        var entity = await queryable
            .FirstOrDefaultAsync(x => x.ExternalUserId == externalUserId, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<UserMappingEntity>(_localizer["UserMapping:UserMappingNotFoundByExternalUserId", externalUserId]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<UserMappingEntity>> GetByExternalUserCodeAsync(string externalUserCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        // String equality is translated to SQL, so whether letter case must match depends on the
        // database collation.
        var entity = await queryable
            .FirstOrDefaultAsync(x => x.ExternalUserCode == externalUserCode, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<UserMappingEntity>(_localizer["UserMapping:UserMappingNotFoundByExternalUserCode", externalUserCode]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<UserMappingEntity>> GetByLisUserIdAsync(int lisUserId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        var entity = await queryable
            .FirstOrDefaultAsync(x => x.LisUserId == lisUserId, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<UserMappingEntity>(_localizer["UserMapping:UserMappingNotFoundByLisUserId", lisUserId]);
        }

        return Result.Ok(entity);
    }
}
