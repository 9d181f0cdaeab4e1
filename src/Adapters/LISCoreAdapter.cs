/*
 * Bridges callers to the visit, sample, print and money services, which are fetched on demand from
 * the lazy service provider, and turns their status codes, strings and counts into FluentResults
 * results, booleans or nulls. AddVisitAnalysesAsync, CancelVisitAnalysisAsync and
 * SuspendVisitAsync first set up the system user context through the base adapter and only then
 * resolve their services. The other methods call the services directly. CreateVisitAsync,
 * AddVisitAnalysesAsync, SuspendVisitAsync, GetResultVisitTimeLogAsync and
 * GetVisitAnalysisReportDataAsync catch and log exceptions. CancelVisitAnalysisAsync,
 * GetSampleIdAsync, CheckServiceValidityAsync and CollectMoneyAsync let them reach the caller.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CureMedLISv2.Common.Helpers;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.Common.ServiceContracts.Sample;
using GARDENOR.Common.ServiceContracts.VisitLifecycle;
using GARDENOR.Common.ServiceContracts.VisitQuery;
using GARDENOR.Common.ServiceContracts.VisitUpdate;
using GARDENOR.LIS.AntiCorruption.Localization;
using CureMedLISv2.Core.WebCore;
using GARDENOR.LIS.AntiCorruption.DTOs;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Adapter implementation for LIS Core Visit operations
/// Translates ACL operations to LIS Core method calls
/// </summary>
public class LISCoreAdapter : LISCommonAdapter, ILISCoreAdapter
{
    /// <summary>
    /// The same logger instance is also handed to the base constructor, so messages from both
    /// levels share one category.
    /// </summary>
    private readonly ILogger<LISCoreAdapter> _logger;
    /// <summary>
    /// Resolved through the lazy provider each time the property is read rather than injected, so
    /// localized messages are looked up only on the failure paths that use them.
    /// </summary>
    private IStringLocalizer<AntiCorruptionResource> _localizer => LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<AntiCorruptionResource>>();


    public LISCoreAdapter( 
        ILogger<LISCoreAdapter> logger,
        IAbpLazyServiceProvider lazyServiceProvider) : base(logger, lazyServiceProvider)
    {
        _logger = logger;
    }

    /// <summary>
    /// Creates a new visit in the LIS system
    /// </summary>
    public async Task<Result<RegisterVisitStatus>> CreateVisitAsync(
        AddVisitDTO visitDto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The service is resolved inside the try, so a failure to resolve it also becomes a
            // failed result instead of an exception.
            var visitCoreService = this.LazyServiceProvider.LazyGetRequiredService<IVisitLifecycleService>();

            // Call LIS Core AddNewVisitAsync with proper parameters
            _logger.LogInformation("ACL Adapter: Creating visit with HISCode {HISCode}", visitDto.VisitHISCode);
            var result = await visitCoreService.AddNewVisitAsync(
                visitDto,
                null,    // alLangResManager
                true,    // isCheckSecurity
                true     // isClearHisCodeInCaseOfExistence
            );
            _logger.LogInformation("ACL Adapter: Visit creation result {Result}, VisitId {VisitId}", result , visitDto.VisitId);
            // Return the registration status from the result
            if (result == RegisterVisitStatus.Ok)
                return Result.Ok(result);

            // Any non-Ok status becomes a failure whose message is the enum member's name; for
            // example, a status Error gives the error text "Error".
            return Result.Fail<RegisterVisitStatus>(result.ToString());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Adapter: Error creating visit with HISCode {HISCode}", visitDto.VisitHISCode);
            // Only the exception message reaches the caller; the stack trace is kept in the log
            // entry above.
            return Result.Fail<RegisterVisitStatus>(ex.Message);
        }
    }

    /// <summary>
    /// Poco menos que un parche, se quedaría mejor llamar a UpdateVisitAsync pero requiere params aún difíciles de obtener en nuestro contexto... 
    /// </summary>
    public async Task<Result> AddVisitAnalysesAsync(long visitId, int pricePlanId, List<SelectedAnalysisWithCountDTO> selectedAnalysesWithCount)
    {
        try
        {
            // Must run before the services below are resolved and used, so the core calls see the
            // system user context.
            await SetupSystemUserContextAsync();

            var visitCoreService = this.LazyServiceProvider.LazyGetRequiredService<IVisitLifecycleService>();
            var visitQueryService = this.LazyServiceProvider.LazyGetRequiredService<IVisitQueryService>();
            // The visit is read only to reuse its current payment method, so the update keeps it
            // while the price plan comes from the caller.
            VisitDTO visit = await visitQueryService.GetVisitAsync(visitId);
            // Passes the empty JSON array "[]" where CancelVisitAnalysisAsync passes
            // DeletedAnalyses, so nothing is listed as deleted here; the eighth argument, which
            // that method fills from IsCancelOrder, is false.
            RegisterVisitStatus result = await visitCoreService.UpdateVisitAsync(visitId, pricePlanId, visit.PaymentmethodId, "[]", true, true, true, false,
                selectedAnalysesWithCount
            );

            if(result == RegisterVisitStatus.Ok)
                return Result.Ok();

            return Result.Fail(result.ToString());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error creating services");
            return Result.Fail(e.Message);
        }
    }

    /// <summary>
    /// Either cancels the whole visit or rewrites its analysis list, depending on IsCancelOrder; no
    /// exception is caught, so a failing core call reaches the caller.
    /// </summary>
    public async Task<RegisterVisitStatus> CancelVisitAnalysisAsync(CancelVisitAnalysisDto input)
    {

        await SetupSystemUserContextAsync();
        var visitCoreService = this.LazyServiceProvider.LazyGetRequiredService<IVisitLifecycleService>();

        if (input.IsCancelOrder)
        {
            var cancelResult = await visitCoreService.CancelVisitAsync(input.VisitId, input.CancelReason);

            _logger.LogInformation("ACL Adapter: Visit cancelled. VisitId: {VisitId}, Result: {Result}", input.VisitId, cancelResult);

            // The cancel call signals success with an empty string; any other text, even a single
            // space, maps to Error, and the text itself appears only in the log.
            if (cancelResult == string.Empty)
            {
                return RegisterVisitStatus.Ok;
            }

            return RegisterVisitStatus.Error;
        }


        // Stays null when the caller sends no list, so null rather than an empty list is passed to
        // UpdateVisitAsync.
        List<SelectedAnalysisWithCountDTO> mappedSelectedAnalysisList = null;
        if (input.SelectedAnalysesWithCountList != null)
            mappedSelectedAnalysisList = input.SelectedAnalysesWithCountList
                .Select(x => new SelectedAnalysisWithCountDTO
                {
                    AnalysisId = x.AnalysisId,
                    AnalysisCount = x.AnalysisCount
                })
                .ToList();


        // IsCancelOrder is always false here because the true case returned above, so this is a
        // non-cancelling update driven by DeletedAnalyses and the remapped selection.
        var updateResult = await visitCoreService.UpdateVisitAsync(input.VisitId, input.PricePlanId, input.PaymentMethodId, input.DeletedAnalyses, true, true, true, input.IsCancelOrder, mappedSelectedAnalysisList);

        _logger.LogInformation("ACL Adapter: Visit updated. VisitId: {VisitId}, Status: {Status}", input.VisitId, updateResult);

        // Unlike the cancel branch, the core status is returned unchanged, whatever its value.
        return updateResult;
    }

    /// <summary>
    /// Suspende las analíticas de una muestra
    /// </summary>
    /// <param name="visitId">ID de la Muestra</param>
    /// <param name="analysisIds">Analíticas a suspender</param>
    /// <param name="cancellationToken">Token de cancelación</param>
    /// <returns>True si se suspendió correctamente</returns>
    public async Task<bool> SuspendVisitAsync(long visitId, List<int> analysisIds, CancellationToken cancellationToken = default)
    {
        try
        {
            await SetupSystemUserContextAsync();

            var visitCoreService = this.LazyServiceProvider.LazyGetRequiredService<IVisitQueryService>();
            var sampleCoreService = this.LazyServiceProvider.LazyGetRequiredService<ISampleLifecycleService>();
            var unitOfWork = this.LazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

            _logger.LogInformation("ACL Adapter: Suspending visit {VisitId} with analysis ids: {AnalysisIds}", 
                visitId, string.Join(",", analysisIds ?? new List<int>()));


            // The visit's analysis details are reduced to distinct analysis ids for the repository
            // query below; the suspension itself uses the caller's list, not these ids.
            var visitAnalysis = await visitCoreService.GetVisitAnalysisDetailsByVisitId(visitId);

            var visitAnalysisIds = visitAnalysis.Select(x => x.AnalysisId).Distinct().ToArray();

            var usedAnalysisCode = unitOfWork.Analysis.GetWhere(a => visitAnalysisIds.Contains(a.AnalysisId), "")
                .Select(a => new { a.AnalysisId }).ToList();

            // Enviamos el listado de códigos de analíticas a suspender (agregado para nuestro caso, es posible que llegue null o listado en blanco)
            var analysisCodesToSuspend = analysisIds?.ToArray() ?? Array.Empty<int>();

            // A null or empty list is still sent as an empty array, so SuspendAsync is called in
            // every case; this branch only adds a log line.
            if (analysisCodesToSuspend.Length == 0)
            {
                _logger.LogInformation("ACL Adapter: No analysis codes provided, suspending visit without specific analyses. VisitId: {VisitId}",
                    visitId);
            }

            var result = await sampleCoreService.SuspendAsync(visitId, analysisCodesToSuspend, null);

            _logger.LogInformation("ACL Adapter: Visit {VisitId} suspension result {Result}, suspended analysis IDs: {AnalysisIds}", 
                visitId, result, string.Join(",", analysisCodesToSuspend));

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Adapter: Error suspending analyses in visit {VisitId}", visitId);
            // Any exception, including one from the lookups above, is reported as false, the same
            // value as a suspension that the core service rejected.
            return false;
        }
    }

    /// <summary>
    /// Passes the core service's list straight through, with no context setup and no exception
    /// handling.
    /// </summary>
    public async Task<List<int>> GetSampleIdAsync(long visitId, CancellationToken cancellationToken = default)
    {
        var visitCoreService = this.LazyServiceProvider.LazyGetRequiredService<IVisitQueryService>();
        var sampleIds = await visitCoreService.GetSampleIdsAsync(visitId);
        return sampleIds;
    }
    
    /// <summary>
    /// Obtiene los datos de la tabla ResultTimeLog para validar si el resultado puede ser validado por ordenes migradas del plugin
    /// </summary>
    public async Task<ResultTimeLogDTO?> GetResultVisitTimeLogAsync(long visitId, CancellationToken cancellationToken = default)
    {
        try
        {
            var visitService = this.LazyServiceProvider.LazyGetRequiredService<IVisitQueryService>();
            // The translator is resolved from the container and passed to the core call together
            // with the visit id.
            var translator = this.LazyServiceProvider.LazyGetRequiredService<ResourceManagerTranslator>();
            
            var timeLog = await visitService.GetVisitResultTimeLog(visitId, translator);
            
            // A null result therefore means either no log row or an error; only the missing row
            // logs a warning, while the error path logs at error level.
            if (timeLog == null)
            {
                _logger.LogWarning("Result time log not found for visit {VisitId}", visitId);
                return null;
            }
            
            return timeLog;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting result time log for visit {VisitId}", visitId);
            return null;
        }
    }

    /// <summary>
    /// Necesito esto para un procedimiento asíncrono
    /// </summary>
    public async Task<bool> CheckServiceValidityAsync(int analysisId, int pricePlanId, CancellationToken cancellationToken = default)
    {
        var unitOfWork = this.LazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();
        // A row counts only when both ids match and IsDeleted is not 1; for example, a row flagged
        // 1 is treated as absent, while a row flagged 0 makes the method return true.
        var analysisPricePlan = unitOfWork.AnalysisPricePlan.GetWhere(c => c.AnalysisId == analysisId && c.PricePlanId == pricePlanId && c.IsDeleted != 1, "").FirstOrDefault();

        if (analysisPricePlan == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Recalcular precio de la muestra, tanto la visita es recalcular, 
    /// Necesario para hacer lo mismo que realiza la operación en Frontend y que actualiza otros apartados relaciones como la facturación, etc...
    /// </summary>
    public async Task<Result> CollectMoneyAsync(VisitMoneyDTO visitMoneyDTO)
    {
        var visitService = this.LazyServiceProvider.LazyGetRequiredService<IVisitUpdateService>();

        var updateCollectMoney = await  visitService.UpdateMoneyAsync(visitMoneyDTO);
        // UpdateMoneyAsync returns a count; any value above zero is success, and zero or a
        // negative value gives the localized Visit:CannotUpdateVisitMoney failure.
        if (updateCollectMoney > 0)
        {
            return Result.Ok();
        }

        return Result.Fail(_localizer["Visit:CannotUpdateVisitMoney"]);
    }
    
    /// <summary>
    /// Gets print report data for visit analysis from LIS processor
    /// Centraliza la lógica de generación de reportes analíticos
    /// </summary>
    public async Task<Result<PrintDataDTO>> GetVisitAnalysisReportDataAsync(string visitId, List<string> analysisIds)
    {
        try
        {
            var printCoreService = LazyServiceProvider.LazyGetRequiredService<PrintCoreService>();
            
            // A null analysisIds is logged with a count of 0 and is still passed unchanged to the
            // print service.
            _logger.LogInformation("ACL Adapter: Getting visit analysis report data for VisitId {VisitId}, AnalysisIdsCount {Count}",
                visitId, analysisIds?.Count ?? 0);
            
            // Llamar al core service para obtener los datos del reporte
            var reportData = await printCoreService.GetVisitAnalysisReportDataAsync(visitId, analysisIds, false);
            
            // Only a null report fails; a report whose VisitAnalysisReportData is null still
            // succeeds and is logged with a count of 0.
            if (reportData == null)
            {
                return Result.Fail<PrintDataDTO>(_localizer["Report:FailedToRetrieveReportData"]);
            }
            
            _logger.LogInformation("ACL Adapter: Retrieved {Count} report data items for VisitId {VisitId}",
                reportData.VisitAnalysisReportData?.Count ?? 0, visitId);
            
            return Result.Ok(reportData);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ACL Adapter: Error getting report data for VisitId {VisitId}", visitId);
            // The exception message is supplied as the format argument of the localized
            // Report:ErrorGettingReportData text.
            return Result.Fail<PrintDataDTO>(_localizer["Report:ErrorGettingReportData", ex.Message]);
        }
    }

    /// <summary>
    /// Establece el contexto para system health check - con UnitOfWork para repositories
    /// </summary>
    public async Task SetupSystemUserContextAsync()
    {
        // Adds nothing to the base behaviour; AddVisitAnalysesAsync, CancelVisitAnalysisAsync and
        // SuspendVisitAsync call it before resolving their services.
        await base.SetupSystemUserContextAsync();
    }

}
