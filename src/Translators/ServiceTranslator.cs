/*
 * Converts external service add and update payloads into AnalysisDTO, copying names, codes and
 * flags. A list of child mapping entities becomes a comma-separated id string. Only the add path
 * stamps the creator, taken from the analysis core service's current user.
 */
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Threading;
using Volo.Abp.Uow;
using Volo.Abp.Validation;
using Volo.Abp.Guids;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using GARDENOR.LIS.AntiCorruption.Entities;
using CureMedLISv2.Common;
using Microsoft.AspNetCore.Http;
using CureMedLISv2.Core.WebCore;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using GARDENOR.Data.Domain;
using CureMedLISv2.Common.DTO;
using GARDENOR.Common.ServiceContracts.Analysis;
using CureMedLISv2.Data.EntityService;
using CureMedLISv2.Core.WebCore.Services;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;

namespace GARDENOR.LIS.AntiCorruption.Translators;
public class ServiceTranslator : IServiceTranslator, ITransientDependency
{
    protected readonly IAbpLazyServiceProvider _lazyServiceProvider;
    public ServiceTranslator(
        IAbpLazyServiceProvider lazyServiceProvider)
    {
        this._lazyServiceProvider = lazyServiceProvider;
    }
    /// <summary>
    /// ChildAnalysisIds joins each child's LisAnalysisId with commas; for example, ids 5 and 9 give
    /// "5,9", and a null or empty list gives null. ChildAnalysisNames is copied from the input, not
    /// derived from the children.
    /// </summary>
    public async Task<FluentResults.Result<AnalysisDTO>> TranslateAddAnalysesAsync(
    AddExternalServiceDto input, List<ExternalServiceMappingEntity>? children = null)
    {
        // Resolved here only to read CurrentUser.UserId for CreationUserId.
        var analysisCoreService = _lazyServiceProvider.LazyGetRequiredService<IAnalysisCoreService>();
        // The AnalysisType cast does no range check, so a number outside the enum passes through
        // as is.
        var analysisDto = new AnalysisDTO
        {
            AnalysisName = input.ServiceName,
            HISCode = input.ServiceHisCode,
            AnalysisType = (CureMedLISv2.Common.AnalysisTypeEnum)input.AnalysisType,
            CreationUserId = analysisCoreService.CurrentUser.UserId,
            IsActive = input.IsActive,
            IsProfile = input.IsProfile,
            IsPrintable = input.IsPrintable,
            ChildAnalysisIds = children?.Any() == true ? string.Join(",", children.Select(c => c.LisAnalysisId)) : null,
            ChildAnalysisNames = input.ChildAnalysisNames,
        };
        return FluentResults.Result.Ok(analysisDto);
    }


    /// <summary>
    /// Uses the same mapping as add but without CreationUserId, so that field keeps its default and
    /// the analysis core service is never resolved.
    /// </summary>
    public async Task<FluentResults.Result<AnalysisDTO>> TranslateUpdateAnalysesAsync(
UpdateExternalServiceDto input, List<ExternalServiceMappingEntity>? children = null)
    {
        var analysisDto = new AnalysisDTO
        {
            AnalysisName = input.ServiceName,
            HISCode = input.ServiceHisCode,
            AnalysisType = (CureMedLISv2.Common.AnalysisTypeEnum)input.AnalysisType,
            IsActive = input.IsActive,
            IsProfile = input.IsProfile,
            IsPrintable = input.IsPrintable,
            ChildAnalysisIds = children?.Any() == true ? string.Join(",", children.Select(c => c.LisAnalysisId)) : null,
            ChildAnalysisNames = input.ChildAnalysisNames,
        };
        return FluentResults.Result.Ok(analysisDto);
    }



}
