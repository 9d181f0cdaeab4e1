/*
 * Contract for storing links between external doctors and LIS doctors. It can create, read, update
 * and delete a mapping by its Guid, or find one by external doctor Guid, external doctor code or
 * LIS doctor id.
 */
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
using Volo.Abp.Guids;
using FluentResults;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// IDoctorMappingManager interface.
/// </summary>
public interface IDoctorMappingManager
{
    Task<Result<Entities.DoctorMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<Entities.DoctorMappingEntity>> CreateAsync(CreateDoctorMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result<Entities.DoctorMappingEntity>> UpdateAsync(Guid id, UpdateDoctorMappingArgs args, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a plain Result with no value, unlike the other write calls, which return the
    /// affected mapping.
    /// </summary>
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IQueryable<Entities.DoctorMappingEntity>> GetQueryableAsync();
    Task<Result<Entities.DoctorMappingEntity>> GetByExternalDoctorIdAsync(Guid externalDoctorId, CancellationToken cancellationToken = default);
    Task<Result<Entities.DoctorMappingEntity>> GetByExternalDoctorCodeAsync(string externalDoctorCode, CancellationToken cancellationToken = default);
    Task<Result<Entities.DoctorMappingEntity>> GetByLisDoctorIdAsync(int lisDoctorId, CancellationToken cancellationToken = default);
}
