/*
 * Converts external create and update doctor payloads into DoctorDTO, and maps a registration
 * status to a result. A null payload gives a failed FluentResults result with a localized message.
 * Field names are renamed on the way: Specialty becomes Specialist, PhoneNumber becomes Mobile and
 * Note becomes Notes, while the password is copied as given.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Core.WebCore;
using CureMedLISv2.Core.WebCore.Services;
using CureMedLISv2.Data.EntityService;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.Common.ServiceContracts;
using GARDENOR.Data.Domain;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Text.Json;
using System.Threading;
using Volo.Abp.Uow;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Http;
using Volo.Abp.Threading;
using Volo.Abp.Validation;

namespace GARDENOR.LIS.AntiCorruption.Translators;

/// <summary>
/// Maps external doctor payloads onto the lab's doctor DTO; a new doctor's commission type and value
/// start at zero.
/// </summary>
public class DoctorTranslator : IDoctorTranslator, ITransientDependency
{
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public DoctorTranslator(IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Stamps CreationDate with the current UTC time. The method awaits nothing, so it completes
    /// synchronously.
    /// </summary>
    public async Task<FluentResults.Result<DoctorDTO>> TranslateForCreateDoctorAsync(CreateExternalDoctorDto externalDto, CancellationToken cancellationToken = default)
    {
        // A null payload returns a failure under the Doctor:ExternalDoctorDtoNull key instead of
        // throwing.
        if (externalDto == null)
            return FluentResults.Result.Fail<DoctorDTO>(_localizer["Doctor:ExternalDoctorDtoNull"]);

        var doctorDto = new DoctorDTO
        {
            DoctorName = externalDto.DoctorName,
            Specialist = externalDto.Specialty,
            Mobile = externalDto.PhoneNumber,
            Password = externalDto.password,
            CreationDate = DateTime.UtcNow,
            CommesionTypeId = 0, // Default commission type
            CommesionValue = 0, // Default commission value
            Notes = externalDto.Note
        };

        return FluentResults.Result.Ok(doctorDto);
    }

    /// <summary>
    /// Builds the same fields as create, but omits CreationDate and commission, so an edit keeps the
    /// stored ones.
    /// </summary>
    public async Task<FluentResults.Result<DoctorDTO>> TranslateForEditDoctorAsync(UpdateExternalDoctorDto externalDto, CancellationToken cancellationToken = default)
    {
        // Follows the same null rule, with the same localized key, as create.
        if (externalDto == null)
            return Result.Fail<DoctorDTO>(_localizer["Doctor:ExternalDoctorDtoNull"]);

        var doctorDto = new DoctorDTO
        {
            DoctorName = externalDto.DoctorName,
            Specialist = externalDto.Specialty,
            Mobile = externalDto.PhoneNumber,
            Password = externalDto.password,
            Notes = externalDto.Note
        };

        return Result.Ok(doctorDto);
    }

    /// <summary>
    /// Only RegisterDoctorStatus.success gives Ok. Any other status fails with the enum member's
    /// name as the message, so the result carries the raw status name rather than localized text.
    /// The doctorDto argument plays no part in the outcome.
    /// </summary>
    public FluentResults.Result TranslateResult(RegisterDoctorStatus status, DoctorDTO doctorDto)
    {
        if (status != CureMedLISv2.Common.RegisterDoctorStatus.success)
        {
            // ToString on an enum value gives its member name, or the number itself when the value
            // matches no named member.
            return FluentResults.Result.Fail(status.ToString());
        }
        return FluentResults.Result.Ok();
    }
}
