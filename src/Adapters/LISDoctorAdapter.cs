/*
 * Wraps the core doctor service so that creating and updating a doctor return FluentResults
 * values. Each method lazily resolves IDoctorCoreService, awaits the core call and logs whether it
 * succeeded. A success maps to Ok(RegisterDoctorStatus.Inserted), a core failure maps to a
 * localized Fail, and any exception becomes a Fail carrying the exception message. Neither method
 * reads its cancellation token.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.Common.ServiceContracts.Doctor;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISDoctorAdapter : LISCommonAdapter, ILISDoctorAdapter, ITransientDependency
{
    private readonly ILogger<LISDoctorAdapter> _logger;
    /// <summary>
    /// Each access goes through the lazy service provider, so the localizer is only looked up once
    /// a failure message is needed.
    /// </summary>
    private IStringLocalizer<AntiCorruptionResource> _localizer => LazyGetRequiredService<IStringLocalizer<AntiCorruptionResource>>();

    /// <summary>
    /// The base class takes the core adapter's logger, while this adapter writes its own entries
    /// through doctorLogger.
    /// </summary>
    public LISDoctorAdapter(ILogger<LISCoreAdapter> logger, IAbpLazyServiceProvider lazyServiceProvider, ILogger<LISDoctorAdapter> doctorLogger) : base(logger, lazyServiceProvider)
    {
        _logger = doctorLogger;
    }

    // ILISDoctorAdapter methods...
    public async Task<Result<RegisterDoctorStatus>> CreateDoctorAsync(DoctorDTO doctorDTO, System.Threading.CancellationToken cancellationToken = default)
    {
        try
        {
            // The core service is resolved per call rather than in the constructor.
            var doctorCoreService = LazyGetRequiredService<IDoctorCoreService>();
            var result = await doctorCoreService.CreateDoctorAsync(doctorDTO);
            _logger.LogInformation("ACL Adapter: Doctor creation result {Result}, DoctorId {DoctorId}", result.Succes ? "Succeeded" : "Failed", result.Id);

            if (result.Succes)
            {
                // The new id is written back into the caller's DTO, so the caller can read it
                // after a success. On failure the DTO is left unchanged.
                doctorDTO.DoctorId = result.Id;
                return Result.Ok(RegisterDoctorStatus.Inserted);
            }
            else
            {
                return Result.Fail<RegisterDoctorStatus>(_localizer["Doctor:FailedToCreateDoctor"]);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Adapter: Error creating doctor");
            // The raw exception message is returned as the failure reason. It is not localized,
            // unlike the failure messages above.
            return Result.Fail<RegisterDoctorStatus>(ex.Message);
        }
    }
    public async Task<Result<RegisterDoctorStatus>> UpdateDoctorAsync(DoctorDTO doctorDTO, System.Threading.CancellationToken cancellationToken = default)
    {
        try
        {
            var doctorCoreService = LazyGetRequiredService<IDoctorCoreService>();
            var result = await doctorCoreService.EditDoctorAsync(doctorDTO);
            _logger.LogInformation("ACL Adapter: Doctor update result {Result}, DoctorId {DoctorId}", result.Succes ? "Succeeded" : "Failed", result.Id);

            // A successful update also reports Inserted, the same status that CreateDoctorAsync
            // returns, and the DTO's id is not touched.
            if (result.Succes) return Result.Ok(RegisterDoctorStatus.Inserted);
            else
            {
                return Result.Fail<RegisterDoctorStatus>(_localizer["Doctor:FailedToUpdateDoctor"]);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Adapter: Error updating doctor");
            return Result.Fail<RegisterDoctorStatus>(ex.Message);
        }
    }
}
