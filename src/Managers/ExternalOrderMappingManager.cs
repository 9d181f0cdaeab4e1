/*
 * Reads, creates, updates and deletes external order mapping records through an ABP repository,
 * returning FluentResults values instead of throwing when a record is absent. Each read either
 * finds a record by primary key or takes the first row matching one of four columns. A missing row
 * becomes a failure whose localized message embeds the value searched for. Writes pass autoSave
 * false, so they are flushed when the surrounding unit of work saves. The two injected fields are
 * the only state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class ExternalOrderMappingManager : DomainService, IExternalOrderMappingManager
{
    private readonly IRepository<ExternalOrderMappingEntity, Guid> _repository;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public ExternalOrderMappingManager(
        IRepository<ExternalOrderMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<ExternalOrderMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The true argument asks the repository to include details; a null return means no row has
        // this key and is turned into a failure rather than an exception.
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity == null)
        {
            // The id is passed as a format argument, so the localized message can show the key
            // that was not found.
            return Result.Fail<ExternalOrderMappingEntity>(_localizer["ExternalOrderMapping:ExternalOrderMappingNotFoundById", id]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<ExternalOrderMappingEntity>> CreateAsync(CreateExternalOrderMappingArgs args, CancellationToken cancellationToken = default)
    {
        // With autoSave false the insert is only tracked, and the row is written when the
        // surrounding unit of work saves, not before this method returns.
        var entity = ExternalOrderMappingEntity.Create(args);
        await _repository.InsertAsync(entity, false, cancellationToken);
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalOrderMappingEntity>> UpdateAsync(Guid id, UpdateExternalOrderMappingArgs args, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalOrderMappingEntity>(_localizer["ExternalOrderMapping:ExternalOrderMappingNotFoundById", id]);
        }
        // The entity applies the args to the tracked instance loaded above, and UpdateAsync with
        // autoSave false leaves the actual save to the unit of work.
        entity.Update(args);
        await _repository.UpdateAsync(entity, false, cancellationToken);
        return Result.Ok(entity);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // This is the same lookup as GetAsync, so deleting an absent id returns a failure rather
        // than doing nothing silently.
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity == null)
        {
            return Result.Fail(_localizer["ExternalOrderMapping:ExternalOrderMappingNotFoundById", id]);
        }
        await _repository.DeleteAsync(entity, false, cancellationToken);
        return Result.Ok();
    }

    public async Task<IQueryable<ExternalOrderMappingEntity>> GetQueryableAsync()
    {
        // The query is returned unexecuted, so callers can add filters, paging or projections
        // before it reaches the database.
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<ExternalOrderMappingEntity>> GetByExternalOrderIdAsync(Guid externalOrderId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // No ordering is applied, so if several mappings share this external order id the database
        // decides which one is returned; finding none gives a failure naming the id.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalOrderId == externalOrderId, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalOrderMappingEntity>(_localizer["ExternalOrderMapping:ExternalOrderMappingNotFoundByExternalOrderId", externalOrderId]);
        }
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalOrderMappingEntity>> GetByExternalOrderCodeAsync(string externalOrderCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalOrderCode == externalOrderCode, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalOrderMappingEntity>(_localizer["ExternalOrderMapping:ExternalOrderMappingNotFoundByExternalOrderCode", externalOrderCode]);
        }
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalOrderMappingEntity>> GetByLisVisitIdAsync(long lisVisitId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        var entity = await queryable.FirstOrDefaultAsync(x => x.LisVisitId == lisVisitId, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalOrderMappingEntity>(_localizer["ExternalOrderMapping:ExternalOrderMappingNotFoundByLisVisitId", lisVisitId]);
        }
        return Result.Ok(entity);
    }

    public async Task<Result<ExternalOrderMappingEntity>> GetByLisVisitHisCodeAsync(string lisVisitHisCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        var entity = await queryable.FirstOrDefaultAsync(x => x.LisVisitHisCode == lisVisitHisCode, cancellationToken);
        if (entity == null)
        {
            return Result.Fail<ExternalOrderMappingEntity>(_localizer["ExternalOrderMapping:ExternalOrderMappingNotFoundByLisVisitHisCode", lisVisitHisCode]);
        }
        return Result.Ok(entity);
    }
}
