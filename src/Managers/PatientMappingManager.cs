/*
 * Stores and finds records that tie an external patient's Guid id and string code to an integer
 * LIS patient id and a LisPatientHisCode string, using one ABP repository and a localizer. Get,
 * update and delete first load the row by its Guid key and return a failed Result when it is
 * missing. The four other lookups each query by one mapped key and fail the same way, so no path
 * throws for a missing row. Writes are queued with autoSave false and reach the database only when
 * the surrounding unit of work saves.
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
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using FluentResults;
using Microsoft.Extensions.Logging;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class PatientMappingManager : DomainService, IPatientMappingManager
{
    private readonly IRepository<PatientMappingEntity, Guid> _repository;
    /// <summary>
    /// Each message key resolved here gets the searched value as a format argument, so failures
    /// report what was not found.
    /// </summary>
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public PatientMappingManager(
        IRepository<PatientMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<PatientMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // With includeDetails true, ABP loads the entity with its details; null means no row has
        // this id.
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<PatientMappingEntity>(_localizer["PatientMapping:PatientMappingNotFoundById", id]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<PatientMappingEntity>> CreateAsync(CreatePatientMappingArgs args, CancellationToken cancellationToken = default)
    {
        // Any rules on args live in the entity's Create factory; an exception there escapes, since
        // this method only returns Ok.
        var entity = PatientMappingEntity.Create(args);

        // The insert is only queued, so database errors on it appear when the unit of work saves,
        // after Ok has already been returned.
        await _repository.InsertAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result<PatientMappingEntity>> UpdateAsync(Guid id, UpdatePatientMappingArgs args, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<PatientMappingEntity>(_localizer["PatientMapping:PatientMappingNotFoundById", id]);
        }

        // Mutates the tracked entity in place; the repository call then flags it as modified for
        // the pending save.
        entity.Update(args);

        await _repository.UpdateAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail(_localizer["PatientMapping:PatientMappingNotFoundById", id]);
        }

        // Queued like the insert; the row stays in the database until the unit of work commits.
        await _repository.DeleteAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok();
    }

    public async Task<IQueryable<PatientMappingEntity>> GetQueryableAsync()
    {
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<PatientMappingEntity>> GetByExternalPatientIdAsync(Guid externalPatientId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        // Without an OrderBy, duplicates of this external id give an unspecified pick among them,
        // and unsaved inserts from the same unit of work are missed because the query hits the
        // database.
        var entity = await queryable
            .FirstOrDefaultAsync(x => x.ExternalPatientId == externalPatientId, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<PatientMappingEntity>(_localizer["PatientMapping:PatientMappingNotFoundByExternalPatientId", externalPatientId]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<PatientMappingEntity>> GetByExternalPatientCodeAsync(string externalPatientCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        var entity = await queryable
            .FirstOrDefaultAsync(x => x.ExternalPatientCode == externalPatientCode, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<PatientMappingEntity>(_localizer["PatientMapping:PatientMappingNotFoundByExternalPatientCode", externalPatientCode]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<PatientMappingEntity>> GetByLisPatientIdAsync(int lisPatientId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        var entity = await queryable
            .FirstOrDefaultAsync(x => x.LisPatientId == lisPatientId, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<PatientMappingEntity>(_localizer["PatientMapping:PatientMappingNotFoundByLisPatientId", lisPatientId]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<PatientMappingEntity>> GetByLisPatientHisCodeAsync(string lisPatientHisCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        // Both string lookups compare in the database, so case sensitivity follows the column
        // collation rather than C# string equality.
        var entity = await queryable
            .FirstOrDefaultAsync(x => x.LisPatientHisCode == lisPatientHisCode, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<PatientMappingEntity>(_localizer["PatientMapping:PatientMappingNotFoundByLisPatientHisCode", lisPatientHisCode]);
        }

        return Result.Ok(entity);
    }
}
