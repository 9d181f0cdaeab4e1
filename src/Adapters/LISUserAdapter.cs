/*
 * Implements user operations by resolving core LIS services on demand and turning their outcomes
 * into FluentResults values. A zero id or a false flag from the core services becomes a failure
 * with a localized message. The status and branch methods catch nothing, so exceptions from the
 * core services reach the caller.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Core.WebCore.Configuration;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters;


public class LISUserAdapter : LISCommonAdapter, ILISUserAdapter
{
    private readonly ILogger<LISUserAdapter> _logger;

    /// <summary>
    /// Resolved through the lazy service provider on each access rather than injected, and read
    /// only on paths that build a failure message.
    /// </summary>
    private IStringLocalizer<AntiCorruptionResource> _localizer =>
        LazyGetRequiredService<IStringLocalizer<AntiCorruptionResource>>();

    /// <summary>
    /// The first logger is typed for LISCoreAdapter because that is what the base constructor
    /// takes; userLogger is the one this class writes to.
    /// </summary>
    public LISUserAdapter(ILogger<LISCoreAdapter> logger,
    IAbpLazyServiceProvider lazyServiceProvider,
    ILogger<LISUserAdapter> userLogger)
        : base(logger, lazyServiceProvider)
    {
        _logger = userLogger;
    }

    /// <summary>
    /// Gets all user IDs from the GLAB system (only from User entity).
    /// </summary>
    /// <returns>List of all user IDs from GLAB</returns>
    public async Task<Result<List<int>>> GetAllUserIdsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var unitOfWork = LazyGetRequiredService<IUnitOfWork>();

            // The synchronous query runs on a pool thread. The filter IsDeleted != 1 keeps every
            // row whose flag is anything but 1. The token only cancels the task if it is already
            // cancelled before the task starts, and the resulting exception then lands in the
            // catch below as a failed Result.
            var userIds = await Task.Run(() =>
                unitOfWork.User.GetWhere(u => u.IsDeleted != 1)
                    .Select(u => u.UserId)
                    .ToList(),
                cancellationToken);

            _logger.LogInformation("LIS Adapter: Retrieved {Count} user IDs from GLAB",
                userIds.Count);

            return Result.Ok(userIds);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "LIS Adapter: Error getting all user IDs from GLAB");

            return Result.Fail<List<int>>(ex.Message);
        }
    }

    public async Task<Result<int>> CreateUserAsync(UserDTO userDto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // add user
            var userCore = LazyGetRequiredService<UserCoreService>();

            var newUserId = await userCore.AddUserAsync(userDto);
            // A zero id means the insert failed. For example, AddUserAsync returning 0 yields a
            // failed Result with the localized database error instead of Ok(0).
            if (newUserId == 0)
            {
                return Result.Fail(_localizer["User:DatabaseErrorForGlab"]);
            }

            return Result.Ok(newUserId);
        }
        catch (Exception ex)
        {
            return Result.Fail<int>(ex.Message);
        }
    }
    public async Task<Result<bool>> UpdateUserAsync(UserDTO userDto, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation("LIS Adapter: Updating user with UserName {UserName}", userDto.UserName);

            // edit user
            var userCore = LazyGetRequiredService<UserCoreService>();
            var updateUser = await userCore.EditUser(userDto);
            if (!updateUser) return Result.Fail(_localizer["User:UserCouldNotBeUpdated"]);
            // Only reached when EditUser returned true, so the Ok value is always true.
            return Result.Ok(updateUser);
        }
        catch (Exception ex)
        {
            return Result.Fail<bool>(ex.Message);
        }
    }
    public async Task<Result<bool>> UpdateStatusAsync(int userId, bool status, CancellationToken cancellationToken = default)
    {
        var userCore = LazyGetRequiredService<UserCoreService>();
        var updateStatus = await userCore.ToggleUser(userId, status);
        if (!updateStatus) return Result.Fail(_localizer["User:UserCouldNotBeUpdated"]);

        return Result.Ok(updateStatus);

    }

    public async Task<Result<bool>> UpdateBranchAsync(int userId, List<int> branchIds, CancellationToken cancellationToken = default)
    {
        var userCore = LazyGetRequiredService<UserCoreService>();
        var departmentHospitalBranchCoreService = LazyGetRequiredService<DepartmentHospitalBranchCoreService>();

        var departmentHospitalBranches = departmentHospitalBranchCoreService.GetDepartmentHospitalBranches(branchIds);
        // Fails before the user is touched when none of the requested branch ids resolve, for
        // example with an empty branchIds list or ids that have no department rows.
        if (departmentHospitalBranches == null || !departmentHospitalBranches.Any())
        {
            return Result.Fail(_localizer["User:NoValidBranchesFound"]);
        }
        // The resolved rows are serialized whole as JSON into DepartmentHospitalBranchIds, so the
        // core service receives a JSON string rather than the original int list.
        var userbranches = new UserBranchesDTO
        {
            UserID = userId,
            DepartmentHospitalBranchIds = JsonConvert.SerializeObject(departmentHospitalBranches)
        };

        var updateSuccess = userCore.UpdateBranches(userbranches);

        return updateSuccess
            ? Result.Ok(true)
            : Result.Fail(_localizer["User:UpdateFailed"]);
    }
}
