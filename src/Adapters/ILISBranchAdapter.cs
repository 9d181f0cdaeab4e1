using CureMedLISv2.Common.DTO;
using FluentResults;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public interface ILISBranchAdapter
{
    Task<Result<int>> CreateBranchAsync(HospitalBranchDTO branchDto,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns false or a failed Result when the branch can't be updated.
    /// </summary>
    Task<Result<bool>> UpdateBranchAsync(HospitalBranchDTO branchDto,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies GRM <c>priceplan</c> changes to LIS <c>hospitalbranchpriceplan</c>.
    /// <paramref name="lisPricePlanIds"/> is an empty list when GRM has no active configuration left.
    /// </summary>
    Task<Result<BranchPricePlansSyncOutcome>> SyncBranchPricePlansAsync(
        int lisHospitalBranchId,
        List<int> lisPricePlanIds,
        CancellationToken cancellationToken = default);
}
