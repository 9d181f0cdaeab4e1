/*
 * Contract for storing links between external patients and LIS patients. It offers create, read,
 * update and delete by mapping Guid, plus lookups by external patient Guid, external patient code,
 * LIS patient id or LIS patient HIS code.
 */
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using Volo.Abp.Guids;
using FluentResults;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Managers;

/// <summary>
/// IPatientMappingManager interface.
/// </summary>
public interface IPatientMappingManager
{
    Task<Result<Entities.PatientMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);
    Task<Result<Entities.PatientMappingEntity>> CreateAsync(CreatePatientMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result<Entities.PatientMappingEntity>> UpdateAsync(Guid id, UpdatePatientMappingArgs args, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The only member not wrapped in a Result, so callers compose their own queries on it.
    /// </summary>
    Task<IQueryable<Entities.PatientMappingEntity>> GetQueryableAsync();
    Task<Result<Entities.PatientMappingEntity>> GetByExternalPatientIdAsync(Guid externalPatientId, CancellationToken cancellationToken = default);
    Task<Result<Entities.PatientMappingEntity>> GetByExternalPatientCodeAsync(string externalPatientCode, CancellationToken cancellationToken = default);
    /// <summary>
    /// LIS-side lookups come in two forms: the int patient id here and the HIS code string below.
    /// </summary>
    Task<Result<Entities.PatientMappingEntity>> GetByLisPatientIdAsync(int lisPatientId, CancellationToken cancellationToken = default);
    Task<Result<Entities.PatientMappingEntity>> GetByLisPatientHisCodeAsync(string lisPatientHisCode, CancellationToken cancellationToken = default);
}
