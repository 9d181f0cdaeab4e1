/*
 * Turns an external branch payload into the lab's HospitalBranchDTO for create or edit, and turns
 * a plain success flag into a result. Outcomes are wrapped in a FluentResults result instead of
 * throwing. Each method stands alone, and calls share no state beyond the injected logger and
 * localizer.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Core.WebCore;
using CureMedLISv2.Core.WebCore.Services;
using CureMedLISv2.Data.EntityService;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using GARDENOR.Common.ServiceContracts;
using GARDENOR.Data.Domain;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Http;
using Volo.Abp.Threading;
using Volo.Abp.Validation;
using Volo.Abp.Uow;
using FluentResults;



namespace GARDENOR.LIS.AntiCorruption.Translators;
public class BranchTranslator : IBranchTranslator, ITransientDependency
{
    private readonly ILogger<BranchTranslator> _logger;
    private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

    public BranchTranslator(
        ILogger<BranchTranslator> logger,
        IStringLocalizer<AntiCorruptionResource> localizer)
    {
        _logger = logger;
        _localizer = localizer;
    }

    /// <summary>
    /// Copies only Name and WorkingDaysText from the payload, while HospitalId is always 1 and
    /// CreationDate is the current UTC time. The external branch id is only logged and is not
    /// carried into the DTO. The method contains no await, so it completes synchronously.
    /// </summary>
    public async Task<FluentResults.Result<HospitalBranchDTO>> TranslateForCreateBranchAsync(ExternalBranchDto externalDto, CancellationToken cancellationToken = default)
    {
        // A null payload yields a failed result with the localized Branch:ExternalBranchDtoNull
        // text rather than an exception.
        if (externalDto == null)
            return FluentResults.Result.Fail<HospitalBranchDTO>(_localizer["Branch:ExternalBranchDtoNull"]);

        var branchDto = new HospitalBranchDTO
        {
            Name = externalDto.Name,
            HospitalId = 1,
            CreationDate = DateTime.UtcNow,
            WorkingDaysText = externalDto.WorkingDaysText
        };

        _logger.LogDebug("Translated external branch {ExternalBranchId} to HospitalBranchDTO",
            externalDto.ExternalBranchId);

        return FluentResults.Result.Ok(branchDto);
    }

    /// <summary>
    /// Uses the same mapping as create, but CreationDate is left at its default value.
    /// </summary>
    public async Task<FluentResults.Result<HospitalBranchDTO>> TranslateForEditBranchAsync(ExternalBranchDto externalDto, CancellationToken cancellationToken = default)
    {
        if (externalDto == null)
            return FluentResults.Result.Fail<HospitalBranchDTO>(_localizer["Branch:ExternalBranchDtoNull"]);
        var branchDto = new HospitalBranchDTO
        {
            Name = externalDto.Name,
            HospitalId = 1,
            WorkingDaysText = externalDto.WorkingDaysText
        };

        _logger.LogDebug("Translated external branch {ExternalBranchId} for edit to HospitalBranchDTO",
            externalDto.ExternalBranchId);

        return FluentResults.Result.Ok(branchDto);
    }

    /// <summary>
    /// A true flag gives Ok and ignores errorMessage. A false flag gives a failure with
    /// errorMessage, or with the localized Branch:BranchOperationFailed text when errorMessage is
    /// null. Example: (false, null) fails with the fallback text.
    /// </summary>
    public FluentResults.Result TranslateResult(bool success, string? errorMessage = null)
    {
        if (!success)
        {
            return FluentResults.Result.Fail(errorMessage ?? _localizer["Branch:BranchOperationFailed"]);
        }
        return FluentResults.Result.Ok();
    }
}
