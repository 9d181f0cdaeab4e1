/*
 * Contract for LIS user management: create and update users, list user ids, set a user's status
 * flag, and replace the branches a user belongs to.
 */
using CureMedLISv2.Common.DTO;
using FluentResults;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

public interface ILISUserAdapter
{
    Task<Result<int>> CreateUserAsync(UserDTO userDto,
        CancellationToken cancellationToken = default);

    Task<Result<bool>> UpdateUserAsync(UserDTO userDto,
        CancellationToken cancellationToken = default);

    Task<Result<List<int>>> GetAllUserIdsAsync(CancellationToken cancellationToken = default);

    Task<Result<bool>> UpdateStatusAsync(int userId, bool status, CancellationToken cancellationToken = default);
    Task<Result<bool>> UpdateBranchAsync(int userId, List<int> branchIds, CancellationToken cancellationToken = default);
}
