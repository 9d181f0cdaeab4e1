/*
 * Contract for writing patients to the LIS and reading them back. Create and update return an int
 * id, all patient ids can be listed, and a single patient's HIS code can be looked up by id.
 */
using CureMedLISv2.Common.DTO;
using FluentResults;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public interface ILISPatientAdapter
{
    Task<Result<int>> CreatePatientAsync(PatientDTO patientDto,
        CancellationToken cancellationToken = default);

    Task<Result<int>> UpdatePatientAsync(PatientDTO patientDto,
        CancellationToken cancellationToken = default);

    Task<Result<List<int>>> GetAllPatientIdsAsync(CancellationToken cancellationToken = default);

    Task<Result<string>> GetPatientHISCodeAsync(int patientId, CancellationToken cancellationToken = default);

    /// <summary>Loads LIS plan <b>SYSTEM_USER_ID</b> context used by <see cref="ILISPatientAdapter"/> calls from the anti-corruption worker.</summary>
    Task SetupSystemUserContextAsync();
}
