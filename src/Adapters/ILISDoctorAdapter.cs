/*
 * Contract for creating and updating LIS doctors, each returning a registration status wrapped in
 * a Result.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using FluentResults;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public interface ILISDoctorAdapter
{
    Task<Result<RegisterDoctorStatus>> CreateDoctorAsync(DoctorDTO doctorDTO,
        CancellationToken cancellationToken = default);

    Task<Result<RegisterDoctorStatus>> UpdateDoctorAsync(DoctorDTO doctorDTO,
        CancellationToken cancellationToken = default);
}
