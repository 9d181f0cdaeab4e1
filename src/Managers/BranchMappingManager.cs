/*
 * Links branch records in an external system to branch records in the LIS by storing
 * BranchMappingEntity rows, each pairing an external branch id and code with an integer LIS branch
 * id. All reads and writes go through one ABP repository. Every lookup returns a FluentResults
 * Result, so a missing row comes back as a failed result with a localized message instead of an
 * exception. Writes pass autoSave false, so create, update and delete only stage changes, and the
 * surrounding unit of work must save them.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// A domain service whose members share only the injected repository and localizer, so calls keep
/// no state between them.
/// </summary>
public class BranchMappingManager : DomainService, IBranchMappingManager
{
    private readonly IRepository<BranchMappingEntity, Guid> _repository;

    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public BranchMappingManager(
        IRepository<BranchMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer
    )
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<BranchMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Passing includeDetails true loads any related data configured for the entity along with
        // the row.
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity is null)
            return Result.Fail<BranchMappingEntity>(_localizer["BranchMapping:BranchMappingNotFoundById", id]);

        return Result.Ok(entity);
    }

    public async Task<Result<BranchMappingEntity>> CreateAsync(
        CreateBranchMappingArgs args,
        CancellationToken cancellationToken = default
    )
    {
        // The entity's own Create factory builds the row from the args, and this method only
        // persists and wraps it.
        var entity = BranchMappingEntity.Create(args);

        // With autoSave false the insert is only staged, so a database error such as a key
        // conflict shows up when the unit of work saves, after this method has returned Ok.
        var inserted = await _repository.InsertAsync(entity, false, cancellationToken);
        if (inserted is null)
            return Result.Fail<BranchMappingEntity>(_localizer["BranchMapping:BranchMappingCreationFailed"]);

        // Returns the instance built above, not the value that InsertAsync returned.
        return Result.Ok(entity);
    }

    public async Task<Result<BranchMappingEntity>> UpdateAsync(
        Guid id,
        UpdateBranchMappingArgs args,
        CancellationToken cancellationToken = default
    )
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity is null)
            return Result.Fail<BranchMappingEntity>(_localizer["BranchMapping:BranchMappingNotFoundById", id]);

        // Changes the entity loaded above. An unknown id returns before anything is changed.
        entity.Update(args);

        await _repository.UpdateAsync(entity, false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity is null)
            return Result.Fail(_localizer["BranchMapping:BranchMappingNotFoundById", id]);

        // The entity is loaded first so that an unknown id gives a failed Result instead of a
        // silent no-op.
        await _repository.DeleteAsync(entity, false, cancellationToken);

        return Result.Ok();
    }

    public async Task<IQueryable<BranchMappingEntity>> GetQueryableAsync()
    {
        // Returns the query before it runs, so callers can add filters and paging before it
        // reaches the database.
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<BranchMappingEntity>> GetByExternalBranchIdAsync(Guid externalBranchId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // Only the first matching row is taken. The query has no ordering, so if several rows
        // shared an external id, which one comes back is not fixed.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalBranchId == externalBranchId, cancellationToken);

        if (entity is null)
            return Result.Fail<BranchMappingEntity>(_localizer["BranchMapping:BranchMappingNotFoundByExternalBranchId", externalBranchId]);

        return Result.Ok(entity);
    }

    public async Task<Result<BranchMappingEntity>> GetByExternalBranchCodeAsync(string externalBranchCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // Compares the code with plain equality, so whether case matters depends on the database
        // collation.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalBranchCode == externalBranchCode, cancellationToken);

        if (entity is null)
            return Result.Fail<BranchMappingEntity>(_localizer["BranchMapping:BranchMappingNotFoundByExternalBranchCode", externalBranchCode]);

        return Result.Ok(entity);
    }

    public async Task<Result<BranchMappingEntity>> GetByLisBranchIdAsync(int lisBranchId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // The LIS side is keyed by int while the external side uses Guid and string, which is why
        // this lookup takes a different parameter type.
        var entity = await queryable.FirstOrDefaultAsync(x => x.LisBranchId == lisBranchId, cancellationToken);

        if (entity is null)
            return Result.Fail<BranchMappingEntity>(_localizer["BranchMapping:BranchMappingNotFoundByLisBranchId", lisBranchId]);

        return Result.Ok(entity);
    }
}
