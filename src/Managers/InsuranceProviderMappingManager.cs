/*
 * Creates, reads, changes and removes records that pair an external insurance provider's Guid id
 * and string code with an integer LIS insurance company id, all through one ABP repository. Each
 * method that looks a row up by a key returns a FluentResults failure when nothing matches,
 * carrying a localized message and that key, so callers branch on the Result instead of catching
 * exceptions. Inserts, updates and deletes pass autoSave false, so nothing reaches the database
 * until the caller's unit of work saves.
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
using GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;
using FluentResults;
using Microsoft.Extensions.Logging;

namespace GARDENOR.LIS.AntiCorruption.Managers;

public class InsuranceProviderMappingManager : DomainService, IInsuranceProviderMappingManager
{
    private readonly IRepository<InsuranceProviderMappingEntity, Guid> _repository;
    /// <summary>
    /// The indexer's second argument is passed to the localized message as a format argument, so
    /// each failure names the id or code that was searched for.
    /// </summary>
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public InsuranceProviderMappingManager(
        IRepository<InsuranceProviderMappingEntity, Guid> repository,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _repository = repository;
        _localizer = localizer;
    }

    public async Task<Result<InsuranceProviderMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The true argument asks ABP to include details; FindAsync returns null instead of
        // throwing when the id is absent, and the check below turns that into a failed Result.
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<InsuranceProviderMappingEntity>(_localizer["InsuranceProviderMapping:InsuranceProviderMappingNotFoundById", id]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<InsuranceProviderMappingEntity>> CreateAsync(CreateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default)
    {
        // Building the entity and any validation of args belong to the entity's Create factory;
        // this method never returns a failure, so an exception from Create propagates.
        var entity = InsuranceProviderMappingEntity.Create(args);

        // The insert is only queued, so database errors such as constraint violations surface when
        // the unit of work saves, outside this method.
        await _repository.InsertAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result<InsuranceProviderMappingEntity>> UpdateAsync(Guid id, UpdateInsuranceProviderMappingArgs args, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<InsuranceProviderMappingEntity>(_localizer["InsuranceProviderMapping:InsuranceProviderMappingNotFoundById", id]);
        }

        // The entity came back tracked, so Update changes it in place before the repository marks
        // it modified.
        entity.Update(args);

        await _repository.UpdateAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok(entity);
    }

    public async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var entity = await _repository.FindAsync(id, true, cancellationToken);

        if (entity == null)
        {
            return Result.Fail(_localizer["InsuranceProviderMapping:InsuranceProviderMappingNotFoundById", id]);
        }

        await _repository.DeleteAsync(entity, autoSave: false, cancellationToken);

        return Result.Ok();
    }

    public async Task<IQueryable<InsuranceProviderMappingEntity>> GetQueryableAsync()
    {
        // Returns an unfiltered query that has not run yet; callers add conditions and execute it,
        // and no Result wraps it.
        return await _repository.GetQueryableAsync();
    }

    public async Task<Result<InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderIdAsync(Guid externalInsuranceProviderId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        // No ordering is applied, so if several rows share this external id, which one is returned
        // is not fixed here; rows inserted earlier in the same unit of work and not yet saved are
        // not found, because the query runs against the database.
        var entity = await queryable
            .FirstOrDefaultAsync(x => x.ExternalInsuranceProviderId == externalInsuranceProviderId, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<InsuranceProviderMappingEntity>(_localizer["InsuranceProviderMapping:InsuranceProviderMappingNotFoundByExternalInsuranceProviderId", externalInsuranceProviderId]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<InsuranceProviderMappingEntity>> GetByExternalInsuranceProviderCodeAsync(string externalInsuranceProviderCode, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        // The comparison runs in the database, so whether codes that differ only in letter case
        // match depends on the column's collation.
        var entity = await queryable
            .FirstOrDefaultAsync(x => x.ExternalInsuranceProviderCode == externalInsuranceProviderCode, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<InsuranceProviderMappingEntity>(_localizer["InsuranceProviderMapping:InsuranceProviderMappingNotFoundByExternalInsuranceProviderCode", externalInsuranceProviderCode]);
        }

        return Result.Ok(entity);
    }

    public async Task<Result<InsuranceProviderMappingEntity>> GetByLisInsuranceCompanyIdAsync(int lisInsuranceCompanyId, CancellationToken cancellationToken = default)
    {
        var queryable = await _repository.GetQueryableAsync();

        var entity = await queryable
            .FirstOrDefaultAsync(x => x.LisInsuranceCompanyId == lisInsuranceCompanyId, cancellationToken);

        if (entity == null)
        {
            return Result.Fail<InsuranceProviderMappingEntity>(_localizer["InsuranceProviderMapping:InsuranceProviderMappingNotFoundByLisInsuranceCompanyId", lisInsuranceCompanyId]);
        }

        return Result.Ok(entity);
    }
}
