/*
 * Connects callers to the patient core service and the unit of work, returning FluentResults
 * outcomes instead of raw service results. Create and update pass a PatientDTO to the core service
 * and turn its Succes flag and Id into either Ok(id) or a localized failure. Two read methods list
 * the ids of patients not marked deleted and look up one patient's HISCode. Services are fetched
 * lazily from the base adapter inside each call. The four data operations log exceptions and
 * return them as failed results instead of throwing.
 */
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.Common.ServiceContracts.Patient;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Reason:
/// - Implements Injection on Adapter to make multiple implementations - SOLID Single Functionality
/// - this adapter mission is to confirm dependency injection in imit class 
/// - to make sure we get only our target to be consumed
/// - Inheritance to logs and injections 
/// - old poisonous dependencies
/// </summary>
public class LISPatientAdapter : LISCommonAdapter
    , ILISPatientAdapter
{
    /// <summary>
    /// The same logger instance is also passed to the base constructor.
    /// </summary>
    private readonly ILogger<LISCoreAdapter> _logger;

    public LISPatientAdapter(ILogger<LISCoreAdapter> logger, IAbpLazyServiceProvider lazyServiceProvider) : base(logger, lazyServiceProvider)
    {
        _logger = logger;
    }

    /// <summary>
    /// The localizer is fetched through the base class's lazy resolver on each access.
    /// </summary>
    private IStringLocalizer<AntiCorruptionResource> _localizer => LazyGetRequiredService<IStringLocalizer<AntiCorruptionResource>>();

    public async Task<Result<int>> CreatePatientAsync(
        PatientDTO patientDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var patientCoreService = LazyGetRequiredService<IPatientCoreService>();

            _logger.LogInformation(
                "Patient Adapter: Creating patient with HISCode {HISCode}",
                patientDto.HISCode);

            // The core service result provides a Succes flag, the saved patient's Id and optional
            // Messages.
            var result = await patientCoreService.CreatePatientAsync(patientDto);
            // A result marked successful but with an Id of zero or less is still treated as a
            // failure.
            if (!result.Succes || result.Id <= 0)
            {
                // Uses the core service's first message, or the localized unknown-error text when
                // Messages is null or gives nothing.
                var errorMessage = result.Messages?.FirstOrDefault() ?? _localizer["Common:UnknownError"];
                _logger.LogError(
                    "Patient Adapter: Patient creation failed for HISCode {HISCode}, error: {Error}",
                    patientDto.HISCode, errorMessage);
                // The underlying error is placed inside the localized creation-failed message.
                return Result.Fail<int>(_localizer["Patient:PatientCreationFailed", errorMessage]);
            }

            var patientId = result.Id;

            _logger.LogInformation(
                "Patient Adapter: Patient created successfully, PatientId {PatientId}",
                patientId);

            return Result.Ok(patientId);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Patient Adapter: Error creating patient with HISCode {HISCode}",
                patientDto.HISCode);
            return Result.Fail<int>(ex.Message);
        }
    }

    /// <summary>
    /// Returns the id reported by the core service after editing, not the value read from
    /// patientDto.PatientId.
    /// </summary>
    public async Task<Result<int>> UpdatePatientAsync(
        PatientDTO patientDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var patientCoreService = LazyGetRequiredService<IPatientCoreService>();

            _logger.LogInformation(
                "Patient Adapter: Updating patient with ID {PatientId}",
                patientDto.PatientId);

            var result = await patientCoreService.EditPatientAsync(patientDto);
            // Uses the same rule as create: a non-positive Id counts as failure even when Succes
            // is set.
            if (!result.Succes || result.Id <= 0)
            {
                var errorMessage = result.Messages?.FirstOrDefault() ?? _localizer["Common:UnknownError"];
                _logger.LogError(
                    "Patient Adapter: Patient update failed for ID {PatientId}, error: {Error}",
                    patientDto.PatientId, errorMessage);
                return Result.Fail<int>(_localizer["Patient:PatientUpdateFailed", errorMessage]);
            }

            var patientId = result.Id;

            _logger.LogInformation(
                "Patient Adapter: Patient updated successfully, PatientId {PatientId}",
                patientId);

            return Result.Ok(patientId);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Patient Adapter: Error updating patient with ID {PatientId}",
                patientDto.PatientId);
            return Result.Fail<int>(ex.Message);
        }
    }

    /// <summary>
    /// Makes the base class's system user context setup public by awaiting the base implementation.
    /// </summary>
    public async Task SetupSystemUserContextAsync()
    {
        await base.SetupSystemUserContextAsync();
    }

    public async Task<Result<List<int>>> GetAllPatientIdsAsync(
    CancellationToken cancellationToken = default)
    {
        try
        {
            var unitOfWork = LazyGetRequiredService<IUnitOfWork>();

            // The query runs on a thread-pool thread. The token only stops Task.Run from starting;
            // once the query is running it is not cancelled. Only rows whose IsDeleted equals
            // exactly 1 are excluded.
            var patientIds = await Task.Run(() =>
                unitOfWork.Patient
                    .GetWhere(p => p.IsDeleted != 1)
                    .Select(p => p.PatientId)
                    .ToList(),
                cancellationToken);

            _logger.LogInformation(
                "Patient Adapter: Retrieved {Count} patient IDs from GLAB",
                patientIds.Count);

            return Result.Ok(patientIds);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Patient Adapter: Error getting all patient IDs from GLAB");
            return Result.Fail<List<int>>(ex.Message);
        }
    }

    /// <summary>
    /// Gets the HISCode for a specific patient ID
    /// </summary>
    public async Task<Result<string>> GetPatientHISCodeAsync(
        int patientId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var unitOfWork = LazyGetRequiredService<IUnitOfWork>();

            // The lookup is synchronous, and a null result means the patient does not exist.
            var patient = unitOfWork.Patient.GetPatientById(patientId);

            if (patient == null)
            {
                _logger.LogWarning(
                    "Patient Adapter: Patient not found for PatientId {PatientId}",
                    patientId);
                // Not found is logged as a warning and returned as a failure.
                return Result.Fail<string>(_localizer["Patient:PatientWithIdNotFound", patientId]);
            }

            _logger.LogInformation(
                "Patient Adapter: Retrieved HISCode '{HISCode}' for PatientId {PatientId}",
                patient.HISCode, patientId);

            // A patient that exists but has a null HISCode gives Ok with an empty string, so
            // callers can tell "no code" apart from "no patient", which fails.
            return Result.Ok(patient.HISCode ?? string.Empty);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Patient Adapter: Error getting HISCode for PatientId {PatientId}",
                patientId);
            return Result.Fail<string>(ex.Message);
        }
    }

}
