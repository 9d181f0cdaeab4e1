/*
 * Keeps DoctorMappingEntity rows that link a doctor's external id and code to an integer LIS
 * doctor id, so callers can translate doctor references in either direction. Each operation goes
 * through one ABP repository. Lookup methods return a FluentResults Result that fails with a
 * localized, parameterized message when no row matches. Create, update and delete pass autoSave
 * false, so the changes they stage are written only when the surrounding unit of work saves.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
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
/// Holds no per-request state, only the injected repository and localizer that every method uses.
/// </summary>
public class DoctorMappingManager : DomainService, IDoctorMappingManager
{
    private readonly IRepository<DoctorMappingEntity, Guid> _repository;

    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public DoctorMappingManager(
        IRepository<DoctorMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer
    )
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<DoctorMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // includeDetails true asks the repository to load the entity together with its configured
        // related data.
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity is null)
            return Result.Fail<DoctorMappingEntity>(_localizer["DoctorMapping:DoctorMappingNotFoundById", id]);

        return Result.Ok(entity);
    }

    public async Task<Result<DoctorMappingEntity>> CreateAsync(
        CreateDoctorMappingArgs args,
        CancellationToken cancellationToken = default
    )
    {
        // Building the entity is left to its Create factory, and the manager only persists and
        // wraps it.
        var entity = DoctorMappingEntity.Create(args);

        // With autoSave false the row is staged, not written. Database errors such as duplicate
        // keys appear when the unit of work commits.
        var inserted = await _repository.InsertAsync(entity, false, cancellationToken);
        if (inserted is null)
            return Result.Fail<DoctorMappingEntity>(_localizer["DoctorMapping:DoctorMappingCreationFailed"]);

        // The entity built above is returned, not the one InsertAsync handed back.
        return Result.Ok(entity);
    }

    public async Task<Result<DoctorMappingEntity>> UpdateAsync(
        Guid id,
        UpdateDoctorMappingArgs args,
        CancellationToken cancellationToken = default
    )
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity is null)
            return Result.Fail<DoctorMappingEntity>(_localizer["DoctorMapping:DoctorMappingNotFoundById", id]);

        // Applies the args to the entity found above. Nothing is changed when the id is unknown,
        // because the method returns before this line.
        entity.Update(args);

        await _repository.UpdateAsync(entity, false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Loading first means an unknown id yields a failed Result with the id in its message, not
        // an exception.
        var entity = await _repository.FindAsync(id, true, cancellationToken);
        if (entity is null)
            return Result.Fail(_localizer["DoctorMapping:DoctorMappingNotFoundById", id]);

        await _repository.DeleteAsync(entity, false, cancellationToken);

        return Result.Ok();
    }

    public async Task<IQueryable<DoctorMappingEntity>> GetQueryableAsync()
    {
        // Gives callers the raw query so they can filter, sort and page before execution.
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<DoctorMappingEntity>> GetByExternalDoctorIdAsync(Guid externalDoctorId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // Only the first matching row is read. No ordering is applied, so among rows sharing an
        // external id the one returned is not fixed.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalDoctorId == externalDoctorId, cancellationToken);

        if (entity is null)
            return Result.Fail<DoctorMappingEntity>(_localizer["DoctorMapping:DoctorMappingNotFoundByExternalDoctorId", externalDoctorId]);

        return Result.Ok(entity);
    }

    public async Task<Result<DoctorMappingEntity>> GetByExternalDoctorCodeAsync(string externalDoctorCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // Matches the code by plain equality, so sensitivity to case follows the database
        // collation.
        var entity = await queryable.FirstOrDefaultAsync(x => x.ExternalDoctorCode == externalDoctorCode, cancellationToken);

        if (entity is null)
            return Result.Fail<DoctorMappingEntity>(_localizer["DoctorMapping:DoctorMappingNotFoundByExternalDoctorCode", externalDoctorCode]);

        return Result.Ok(entity);
    }

    public async Task<Result<DoctorMappingEntity>> GetByLisDoctorIdAsync(int lisDoctorId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();
        // Keyed by the int LIS doctor id, the reverse direction of the two external lookups above.
        var entity = await queryable.FirstOrDefaultAsync(x => x.LisDoctorId == lisDoctorId, cancellationToken);

        if (entity is null)
            return Result.Fail<DoctorMappingEntity>(_localizer["DoctorMapping:DoctorMappingNotFoundByLisDoctorId", lisDoctorId]);

        return Result.Ok(entity);
    }
}
