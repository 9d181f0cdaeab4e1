/*
 * Translates external patient payloads into PatientDTO for creation or update, using the patient
 * mapping manager to tell new patients from known ones. Creation short-circuits when a mapping
 * exists, returning the stored LIS ids and no DTO. Otherwise it builds a DTO from the configured
 * default region and a title checked against the Title table. Update needs an existing mapping and
 * fills the DTO's ids from it, and the two result methods only log and pass their input through.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.Common.ServiceContracts.Configuration;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Threading;
using Volo.Abp.Uow;
using Volo.Abp.Validation;

namespace GARDENOR.LIS.AntiCorruption.Translators;
public class PatientTranslator : IPatientTranslator, ITransientDependency
{
    private readonly ILogger<PatientTranslator> _logger;
    /// <summary>
    /// Resolves the configuration service and the unit of work on demand inside the methods,
    /// instead of through the constructor.
    /// </summary>
    private readonly IAbpLazyServiceProvider _lazyServiceProvider;
    private readonly IPatientMappingManager _patientMappingManager;
    private readonly IGuidGenerator _guidGenerator;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public PatientTranslator(
        ILogger<PatientTranslator> logger,
        IAbpLazyServiceProvider lazyServiceProvider,
        IPatientMappingManager patientMappingManager,
        IGuidGenerator guidGenerator,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _lazyServiceProvider = lazyServiceProvider;
        _patientMappingManager = patientMappingManager;
        _guidGenerator = guidGenerator;
        _localizer = localizer;
    }


    /// <summary>
    /// Returns a pair: Success=true with a null DTO when the external id is already mapped, or
    /// Success=false with a filled DTO when a new LIS patient must be made. The only failed result
    /// this method builds comes from an unparsable DefaultRegionId.
    /// </summary>
    public async Task<FluentResults.Result<(CreatePatientResultDto result, PatientDTO? patientDto)>> TranslatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default)
    {

        // First check if mapping already exists
        var existingMapping = await _patientMappingManager.GetByExternalPatientIdAsync(externalDto.ExternalPatientId, cancellationToken);
        // Any failed lookup, whatever its reason, is treated as no mapping and leads to building a
        // new patient.
        if (existingMapping.IsSuccess)
        {
            _logger.LogInformation(
                "Translator: Patient mapping already exists for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}",
                externalDto.ExternalPatientId, existingMapping.Value.LisPatientId);

            return Result.Ok((
                new CreatePatientResultDto
                {
                    Success = true,
                    LisPatientId = existingMapping.Value.LisPatientId,
                    LisPatientHISCode = existingMapping.Value.LisPatientHisCode
                },
                default(PatientDTO)));
        }

        _logger.LogInformation(
            "Translator: Creating new patient for ExternalPatientId {ExternalPatientId}, code {PatientCode}",
            externalDto.ExternalPatientId, externalDto.ExternalPatientCode);

        var configurationService = _lazyServiceProvider.LazyGetRequiredService<IConfigurationCoreService>();
        var defaultRegionIdStr = await configurationService.GetConfigurationValueAsync("DefaultRegionId");
        var defaultTitleIdStr = await configurationService.GetConfigurationValueAsync("DefaultTitleId");


        // DefaultRegionId must parse as an int: "12" gives 12, while a missing or non-numeric
        // value fails the whole translation. DefaultTitleId is not checked here but later by the
        // title helper, where a bad value only yields a null title.
        if (!int.TryParse(defaultRegionIdStr, out int defaultRegionId))
        {
            return Result.Fail<(CreatePatientResultDto result, PatientDTO? patientDto)>(_localizer["Patient:DefaultRegionIdInvalid"]);
        }

        // Build contact info JSON array: [{type: 1, value: "phone"}, {type: 2, value: "email"}]
        var contactInfoList = new List<object>();
        // Blank or whitespace-only phone and email values are skipped, so the list holds zero, one
        // or two entries, with phone before email.
        if (!string.IsNullOrWhiteSpace(externalDto.PhoneNumber))
        {
            contactInfoList.Add(new { type = 1, value = externalDto.PhoneNumber });
        }

        if (!string.IsNullOrWhiteSpace(externalDto.Email))
        {
            contactInfoList.Add(new { type = 2, value = externalDto.Email });
        }

        // With default serializer options the anonymous members keep their lowercase names. A
        // phone of "0100" alone gives [{"type":1,"value":"0100"}], and no contact details give [].
        string contactInfoJson = JsonSerializer.Serialize(contactInfoList);
        // PatientName joins the non-blank name parts with single spaces; for example, "Ann", null,
        // "Lee" gives "Ann Lee". Middle and last names default to empty strings, but FirstName
        // does not. The password is 16 random bytes written as 32 uppercase hex characters, and
        // the blood type is always null.
        var patientDto = new PatientDTO
        {
            FirstName = externalDto.GivenName,
            MiddleName = externalDto.MiddleName ?? string.Empty,
            LastName = externalDto.LastName ?? string.Empty,
            PatientName = string.Join(" ", new[] { externalDto.GivenName, externalDto.MiddleName, externalDto.LastName }.Where(p => !string.IsNullOrWhiteSpace(p))),
            DateOfBirth = externalDto.DateOfBirth,
            GenderId = externalDto.Gender,
            RegionId = defaultRegionId,
            ContactInfo = contactInfoJson,
            IdentityNumber = externalDto.IdentityNumber,
            PatientBloodTypeId = null,
            Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            Photo = externalDto.Photo ?? string.Empty,
            TitleId = await ResolveValidTitleIdAsync(externalDto.TitleId, defaultTitleIdStr)
        };

        // Success=false together with a DTO marks that no LIS patient exists yet for this external
        // id. LisPatientId is left at its default.
        return Result.Ok((new CreatePatientResultDto { Success = false }, patientDto));
    }

    /// <summary>
    /// Logs and returns resultDto unchanged as a success. It never fails and does not look at
    /// patientDto.
    /// </summary>
    public async Task<FluentResults.Result<CreatePatientResultDto>> TranslatePatientResultAsync(CreatePatientResultDto resultDto, PatientDTO? patientDto, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Translator: Translating patient creation result for LisPatientId {LisPatientId}",
            resultDto.LisPatientId);

        // Just pass through the result - it's already in the correct format
        return Result.Ok(resultDto);
    }

    /// <summary>
    /// Uses the same pass-through as the create version, logging the update result's PatientId.
    /// </summary>
    public async Task<FluentResults.Result<UpdatePatientResultDto>> TranslateUpdatePatientResultAsync(UpdatePatientResultDto resultDto, PatientDTO? patientDto, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Translator: Translating patient update result for LisPatientId {LisPatientId}",
            resultDto.PatientId);

        // Just pass through the result - it already contains PatientId
        return Result.Ok(resultDto);
    }



    /// <summary>
    /// Unlike creation, a missing mapping is an error here, reported with an unlocalized message
    /// naming the external id. PatientId and HISCode come from the mapping, never from the payload,
    /// and RegionId is reset to the configured default on every update.
    /// </summary>
    public async Task<FluentResults.Result<PatientDTO>> TranslateUpdatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default)
    {
        // Check if mapping exists
        var existingMapping = await _patientMappingManager.GetByExternalPatientIdAsync(externalDto.ExternalPatientId, cancellationToken);
        if (existingMapping.IsFailed)
        {
            _logger.LogWarning(
                "Translator: Patient mapping not found for ExternalPatientId {ExternalPatientId}, cannot update",
                externalDto.ExternalPatientId);

            return Result.Fail<PatientDTO>(
                $"Patient mapping not found for ExternalPatientId {externalDto.ExternalPatientId}. Cannot update.");
        }

        _logger.LogInformation(
            "Translator: Updating patient for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}",
            externalDto.ExternalPatientId, existingMapping.Value.LisPatientId);

        // Fetch defaults from configuration
        var configurationService = _lazyServiceProvider.LazyGetRequiredService<GARDENOR.Common.ServiceContracts.Configuration.IConfigurationCoreService>();
        var defaultRegionIdStr = await configurationService.GetConfigurationValueAsync("DefaultRegionId");
        var defaultTitleIdStr = await configurationService.GetConfigurationValueAsync("DefaultTitleId");

        // Follows the same region rule as creation: an unparsable DefaultRegionId fails with the
        // localized Patient:DefaultRegionIdInvalid text.
        if (!int.TryParse(defaultRegionIdStr, out int defaultRegionId))
        {
            return Result.Fail<PatientDTO>(_localizer["Patient:DefaultRegionIdInvalid"]);
        }

        // Build contact info JSON array: [{type: 1, value: "phone"}, {type: 2, value: "email"}]
        var contactInfoList = new List<object>();
        if (!string.IsNullOrWhiteSpace(externalDto.PhoneNumber))
        {
            contactInfoList.Add(new { type = 1, value = externalDto.PhoneNumber });
        }

        if (!string.IsNullOrWhiteSpace(externalDto.Email))
        {
            contactInfoList.Add(new { type = 2, value = externalDto.Email });
        }

        // Builds the contact JSON only from this payload, exactly as on creation.
        string contactInfoJson = JsonSerializer.Serialize(contactInfoList);
        // Use mapped LIS IDs for update
        var patientDto = new PatientDTO
        {
            PatientId = existingMapping.Value.LisPatientId,
            HISCode = existingMapping.Value.LisPatientHisCode,
            FirstName = externalDto.GivenName,
            MiddleName = externalDto.MiddleName ?? string.Empty,
            LastName = externalDto.LastName ?? string.Empty,
            PatientName = string.Join(" ", new[] { externalDto.GivenName, externalDto.MiddleName, externalDto.LastName }.Where(p => !string.IsNullOrWhiteSpace(p))),
            DateOfBirth = externalDto.DateOfBirth,
            GenderId = externalDto.Gender,
            RegionId = defaultRegionId,
            ContactInfo = contactInfoJson,
            IdentityNumber = externalDto.IdentityNumber,
            PatientBloodTypeId = null,
            Password = null, // not carried over on update, so the LIS password stays as it is
            Photo = externalDto.Photo ?? string.Empty,
            TitleId = await ResolveValidTitleIdAsync(externalDto.TitleId, defaultTitleIdStr)
        };

        return Result.Ok(patientDto);
    }

    /// <summary>
    /// Picks a title id in order: first the external id, if a Title row with that id and IsDeleted
    /// 0 exists. Next comes the configured default, if it parses as a byte and such a row exists,
    /// and otherwise null. Example: external 3 missing and default "1" present gives 1, while a
    /// default of "300" does not parse as a byte and gives null.
    /// </summary>
    private async Task<byte?> ResolveValidTitleIdAsync(byte? externalTitleId, string? defaultTitleIdStr)
    {
        // Resolves the unit of work lazily on each call; it supplies the Title repository used by
        // both checks.
        var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

        // 1. Try external TitleId first (from request)
        if (externalTitleId.HasValue)
        {
            var externalExists = unitOfWork.Title.GetAny(t => t.TitleId == externalTitleId.Value && t.IsDeleted == 0);
            if (externalExists)
                return externalTitleId.Value;

            // An unknown external title is only logged, not reported as an error, before the
            // method falls back to the default.
            _logger.LogWarning("TitleId {TitleId} from external system not found in Title entity, falling back to default", externalTitleId.Value);
        }

        // 2. Fallback to configured default
        if (byte.TryParse(defaultTitleIdStr, out byte defaultTitleId))
        {
            var defaultExists = unitOfWork.Title.GetAny(t => t.TitleId == defaultTitleId && t.IsDeleted == 0);
            if (defaultExists)
                return defaultTitleId;

            // When neither id is usable, the patient gets a null title.
            _logger.LogWarning("Default TitleId {TitleId} from configuration not found in Title entity", defaultTitleId);
        }

        // 3. Return null

        return null;

    }


}
