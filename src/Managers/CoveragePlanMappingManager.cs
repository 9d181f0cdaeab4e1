/*
 * Links coverage plans in an external system to LIS price plans by storing
 * CoveragePlanMappingEntity rows. Each row pairs an external coverage plan id and code with an
 * integer LIS price plan id. One ABP repository serves every operation. Lookups by row id,
 * external id, external code or LIS price plan id wrap their result in a FluentResults Result and
 * report a missing row as a localized failure. Create, update and delete pass autoSave false and
 * leave saving to the enclosing unit of work, so they must run inside one for their changes to
 * persist.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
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
/// Stateless apart from the repository and localizer fields that every method shares.
/// </summary>
public class CoveragePlanMappingManager : DomainService, ICoveragePlanMappingManager
{
    private readonly IRepository<CoveragePlanMappingEntity, Guid> _repository;

    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public CoveragePlanMappingManager(
        IRepository<CoveragePlanMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer
    )
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<CoveragePlanMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // FindAsync returns null for an unknown id instead of throwing, and the null check below
        // relies on that to build the failed Result.
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity is null)
            return Result.Fail<CoveragePlanMappingEntity>(_localizer["CoveragePlanMapping:CoveragePlanMappingNotFoundById", id]);

        return Result.Ok(entity);
    }

    public async Task<Result<CoveragePlanMappingEntity>> CreateAsync(
        CreateCoveragePlanMappingArgs args,
        CancellationToken cancellationToken = default
    )
    {
        // The entity's static factory maps the args onto a new row, so this method never sets
        // fields itself.
        var entity = CoveragePlanMappingEntity.Create(args);

        // The value returned by InsertAsync is not inspected, so this method returns Ok as soon as
        // the staged insert completes. Any database failure appears later, when the unit of work
        // saves.
        await _repository.InsertAsync(entity, false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result<CoveragePlanMappingEntity>> UpdateAsync(
        Guid id,
        UpdateCoveragePlanMappingArgs args,
        CancellationToken cancellationToken = default
    )
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity is null)
            return Result.Fail<CoveragePlanMappingEntity>(_localizer["CoveragePlanMapping:CoveragePlanMappingNotFoundById", id]);

        // Mutates the tracked entity in memory. The repository call below stages the change, but
        // saving is left to the unit of work.
        entity.Update(args);

        await _repository.UpdateAsync(entity, false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Looking the row up first turns an unknown id into a failed Result with the id in its
        // message.
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity is null)
            return Result.Fail(_localizer["CoveragePlanMapping:CoveragePlanMappingNotFoundById", id]);

        await _repository.DeleteAsync(entity, false, cancellationToken);

        return Result.Ok();
    }

    public async Task<IQueryable<CoveragePlanMappingEntity>> GetQueryableAsync()
    {
        // Callers receive a composable query, so no rows are read until they enumerate or await
        // it.
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<CoveragePlanMappingEntity>> GetByExternalCoveragePlanIdAsync(Guid externalCoveragePlanId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // Takes the first row whose ExternalCoveragePlanId matches. The query has no ordering, so
        // if several rows matched, the chosen one is not fixed.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalCoveragePlanId == externalCoveragePlanId, cancellationToken);

        if (entity is null)
            return Result.Fail<CoveragePlanMappingEntity>(_localizer["CoveragePlanMapping:CoveragePlanMappingNotFoundByExternalCoveragePlanId", externalCoveragePlanId]);

        return Result.Ok(entity);
    }

    public async Task<Result<CoveragePlanMappingEntity>> GetByExternalCoveragePlanCodeAsync(string externalCoveragePlanCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // Uses exact equality on the external code, so how case and trailing spaces are handled
        // follows the database collation.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalCoveragePlanCode == externalCoveragePlanCode, cancellationToken);

        if (entity is null)
            return Result.Fail<CoveragePlanMappingEntity>(_localizer["CoveragePlanMapping:CoveragePlanMappingNotFoundByExternalCoveragePlanCode", externalCoveragePlanCode]);

        return Result.Ok(entity);
    }

    public async Task<Result<CoveragePlanMappingEntity>> GetByLisPricePlanIdAsync(int lisPricePlanId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // The LIS side of the mapping is a price plan id, not a coverage plan id. The failure
        // message key names it that way too.
        var entity = await queryable.FirstOrDefaultAsync(x => x.LisPricePlanId == lisPricePlanId, cancellationToken);

        if (entity is null)
            return Result.Fail<CoveragePlanMappingEntity>(_localizer["CoveragePlanMapping:CoveragePlanMappingNotFoundByLisPricePlanId", lisPricePlanId]);

        return Result.Ok(entity);
    }
}
