/*
 * Reads, creates, updates and deletes external service mapping records through an ABP repository,
 * reporting absent records as FluentResults failures with localized messages. Single reads match
 * by primary key or take the first row equal on one of four columns. A batch read filters by a
 * list of external service ids. Writes pass autoSave false, so they are persisted only when the
 * surrounding unit of work saves. The repository and localizer, set once in the constructor, are
 * the only state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class ExternalServiceMappingManager : DomainService, IExternalServiceMappingManager
{
    private readonly IRepository<ExternalServiceMappingEntity, Guid> _repository;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public ExternalServiceMappingManager(
        IRepository<ExternalServiceMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<ExternalServiceMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The true argument asks for details to be included; a null result means no row has this
        // id and becomes a failure carrying the id.
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalServiceMappingEntity>(_localizer["ExternalServiceMapping:ExternalServiceMappingNotFoundById", id]);
        }
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalServiceMappingEntity>> CreateAsync(CreateExternalServiceMappingArgs args, CancellationToken cancellationToken = default)
    {
        // The entity builds itself from the args, and with autoSave false the insert is written
        // only when the unit of work saves.
        var entity = ExternalServiceMappingEntity.Create(args);
        await _repository.InsertAsync(entity, false, cancellationToken);
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalServiceMappingEntity>> UpdateAsync(Guid id, UpdateExternalServiceMappingArgs args, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalServiceMappingEntity>(_localizer["ExternalServiceMapping:ExternalServiceMappingNotFoundById", id]);
        }
        // The tracked entity loaded above is changed in place, and the save is deferred to the
        // unit of work.
        entity.Update(args);
        await _repository.UpdateAsync(entity, false, cancellationToken);
        return Result.Ok(entity);
    }

    public async Task<Result<List<ExternalServiceMappingEntity>>> GetByExternalServiceIdsAsync(List<Guid> externalServiceIds, CancellationToken cancellationToken = default)
    {
        // A null or empty list fails before any query runs, with a message that takes no
        // arguments.
        if (externalServiceIds == null || !externalServiceIds.Any()) return Result.Fail<List<ExternalServiceMappingEntity>>(_localizer["ExternalServiceMapping:ExternalServiceIdsRequired"]);

        var queryable = await _repository.GetQueryableAsync();
        // Contains on the list becomes an IN filter in SQL. Ids with no mapping are simply absent
        // from the result, so for ids [A, B] where only A is mapped the result is Ok with one
        // entity, and a repeated id in the list does not repeat rows.
        var entities = await queryable.Where(x => externalServiceIds.Contains(x.ExternalServiceId)).ToListAsync(cancellationToken);
        // Only a result with no matches at all is a failure; a caller that needs every id covered
        // must compare the returned ids itself.
        if (!entities.Any()) return Result.Fail<List<ExternalServiceMappingEntity>>(_localizer["ExternalServiceMapping:NoExternalServiceMappingForIds"]);

        return Result.Ok(entities);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity == null)
        {
            return Result.Fail(_localizer["ExternalServiceMapping:ExternalServiceMappingNotFoundById", id]);
        }
        await _repository.DeleteAsync(entity, false, cancellationToken);
        return Result.Ok();
    }

    public async Task<IQueryable<ExternalServiceMappingEntity>> GetQueryableAsync()
    {
        // The query is returned unexecuted, so callers can compose further operators before it
        // reaches the database.
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<ExternalServiceMappingEntity>> GetByExternalServiceIdAsync(Guid externalServiceId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // With no ordering, the database picks which row is returned when several mappings share
        // this id; finding none yields a failure naming the id.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalServiceId == externalServiceId, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalServiceMappingEntity>(_localizer["ExternalServiceMapping:ExternalServiceMappingNotFoundByExternalServiceId", externalServiceId]);
        }
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalServiceMappingEntity>> GetByExternalServiceCodeAsync(string externalServiceCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalServiceCode == externalServiceCode, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalServiceMappingEntity>(_localizer["ExternalServiceMapping:ExternalServiceMappingNotFoundByExternalServiceCode", externalServiceCode]);
        }
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalServiceMappingEntity>> GetByLisAnalysisIdAsync(int lisAnalysisId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        var entity = await queryable.FirstOrDefaultAsync(x => x.LisAnalysisId == lisAnalysisId, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalServiceMappingEntity>(_localizer["ExternalServiceMapping:ExternalServiceMappingNotFoundByLisAnalysisId", lisAnalysisId]);
        }
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalServiceMappingEntity>> GetByLisAnalysisHisCodeAsync(string lisAnalysisHisCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        var entity = await queryable.FirstOrDefaultAsync(x => x.LisAnalysisHisCode == lisAnalysisHisCode, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalServiceMappingEntity>(_localizer["ExternalServiceMapping:ExternalServiceMappingNotFoundByLisAnalysisHisCode", lisAnalysisHisCode]);
        }
        return Result.Ok(entity);
    }
}
