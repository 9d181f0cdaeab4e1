/*
 * Contract for adding, updating and deleting LIS analyses, where deletion takes a batch of
 * analysis ids.
 */
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using FluentResults;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public interface ILISServiceAdabter
{
    Task<Result<int>> AddAnalysisAsync(AnalysisDTO analysisDTO);

    Task<Result<bool>> UpdateAnalysisAsync(AnalysisDTO analysisDTO);

    Task<Result<DeleteStatusViewModel>> DeletedAnalysisAsync(List<int> analysisIdList);
}
