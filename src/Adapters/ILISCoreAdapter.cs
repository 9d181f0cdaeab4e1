/*
 * Contract for visit operations against the LIS core: registering a visit, adding or cancelling
 * its analyses, suspending it, collecting money, and reading sample ids, result timing logs and
 * report data. It also checks whether an analysis is valid under a price plan.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;


namespace GARDENOR.LIS.AntiCorruption.Adapters;

public interface ILISCoreAdapter
{
    Task<Result<RegisterVisitStatus>> CreateVisitAsync(AddVisitDTO visitDto, CancellationToken cancellationToken = default);
    Task<Result> AddVisitAnalysesAsync(long visitId, int pricePlanId, List<SelectedAnalysisWithCountDTO> selectedAnalysesWithCount);
    Task<RegisterVisitStatus> CancelVisitAnalysisAsync(CancelVisitAnalysisDto input);
    Task<List<int>> GetSampleIdAsync(long visitId, CancellationToken cancellationToken = default);
    Task<bool> SuspendVisitAsync(long visitId, List<int> analysisIds, CancellationToken cancellationToken = default);
    Task<ResultTimeLogDTO> GetResultVisitTimeLogAsync(long visitId, CancellationToken cancellationToken = default);
    Task<bool> CheckServiceValidityAsync(int analysisId, int pricePlanId, CancellationToken cancellationToken = default);
    Task<Result> CollectMoneyAsync(VisitMoneyDTO visitMoneyDTO);
    /// <summary>
    /// Takes the visit id and the analysis ids as strings, unlike the numeric ids used elsewhere in
    /// this interface.
    /// </summary>
    Task<Result<PrintDataDTO>> GetVisitAnalysisReportDataAsync(string visitId, List<string> analysisIds);
    Task SetupSystemUserContextAsync();

    
}
