/*
 * Wraps the LIS hospital-branch core service so that branch creation, branch updates and
 * price-plan link syncing each return a FluentResults Result instead of throwing. Every operation
 * first switches the session user to the system user through the base class, then resolves its
 * collaborators lazily from the service provider. Failures are logged and turned into localized
 * error messages, with any caught exception attached as the cause. Price-plan syncing reads the
 * current active links through the unit of work, diffs them against the requested set, and hands
 * the whole desired set to the core service in one call.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Core.WebCore.Configuration;
using CureMedLISv2.Core.WebCore.Services;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters
{
    /// <summary>
    /// LIS Adapter for branch operations
    /// </summary>
    public class LISBranchAdapter : LISCommonAdapter, ILISBranchAdapter, ITransientDependency
    {
        // IsDeleted value marking a logically deleted record
        private const byte DeletedFlag = 1;

        /// <summary>
        /// The base class receives the logger and provider; this class resolves its own logger
        /// lazily through the provider.
        /// </summary>
        public LISBranchAdapter(
            ILogger<LISCoreAdapter> logger,
            IAbpLazyServiceProvider lazyServiceProvider)
            : base(logger, lazyServiceProvider)
        {
        }

        /// <summary>
        /// Resolved from the provider on each access rather than injected, so the constructor only
        /// needs what the base class takes.
        /// </summary>
        private ILogger<LISBranchAdapter> _logger =>
            LazyServiceProvider.LazyGetRequiredService<ILogger<LISBranchAdapter>>();
        private IStringLocalizer<AntiCorruptionResource> _localizer =>
            LazyServiceProvider.LazyGetRequiredService<IStringLocalizer<AntiCorruptionResource>>();

        /// <summary>
        /// Create a new branch in LIS
        /// </summary>
        /// <param name="branchDto">Branch data to create</param>
        /// <returns>Result with LIS HospitalBranchId on success</returns>
        public async Task<Result<int>> CreateBranchAsync(HospitalBranchDTO branchDto, CancellationToken cancellationToken = default)
        {
            try
            {
                // The system user is set before the core service runs so the work is done under
                // that user; setup failures are swallowed by the base class, so creation goes
                // ahead even without a user context.
                await SetupSystemUserContextAsync();

                var hospitalBranchCoreService =
                    LazyServiceProvider.LazyGetRequiredService<HospitalBranchCoreService>();

                // A null result from the core service is reported as a failed Result rather than
                // an exception; otherwise the new LIS HospitalBranchId is returned.
                var result = await hospitalBranchCoreService.AddHospitalBranch(branchDto);
                if (result == null)
                {
                    _logger.LogError("ACL Adapter: AddHospitalBranch returned null");
                    return Result.Fail<int>(_localizer["Branch:BranchCreateFailedNullService"]);
                }
                _logger.LogInformation("ACL Adapter: Branch creation succeeded, BranchId {BranchId}",
                    result.HospitalBranchId);
                return Result.Ok(result.HospitalBranchId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Adapter: Error creating branch");
                // Any exception from setup, resolution or the core service ends here and becomes a
                // failed Result carrying the exception as its cause.
                return Result.Fail<int>(new Error(_localizer["Branch:BranchCreateFailed"]).CausedBy(ex));
            }
        }

        /// <summary>
        /// Update an existing branch in LIS
        /// </summary>
        /// <param name="branchDto">Branch data to update (HospitalBranchId identifies the branch)</param>
        /// <returns>Result of operation</returns>
        public async Task<Result<bool>> UpdateBranchAsync(HospitalBranchDTO branchDto, CancellationToken cancellationToken = default)
        {
            try
            {
                await SetupSystemUserContextAsync();

                var hospitalBranchCoreService =
                    LazyServiceProvider.LazyGetRequiredService<HospitalBranchCoreService>();

                // EditHospitalBranch is synchronous and reports its outcome as text: a result
                // equal to string.Empty means success, and any other value is passed on as the
                // reason in the localized failure message.
                var result = hospitalBranchCoreService.EditHospitalBranch(branchDto);
                _logger.LogInformation(
                    "ACL Adapter: Branch update result {Result}, BranchId {BranchId}",
                    result == string.Empty ? "Succeeded" : "Failed", branchDto.HospitalBranchId);

                if (result == string.Empty)
                {
                    return Result.Ok(true);
                }

                return Result.Fail<bool>(_localizer["Branch:BranchUpdateFailedWithReason", result]);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Adapter: Error updating branch");
                return Result.Fail<bool>(new Error(_localizer["Branch:BranchUpdateFailed"]).CausedBy(ex));
            }
        }

        /// <summary>
        /// Synchronizes branch ↔ price-plan links to the desired set: links missing ones, unlinks removed ones
        /// </summary>
        public async Task<Result<BranchPricePlansSyncOutcome>> SyncBranchPricePlansAsync(
            int lisHospitalBranchId,
            List<int> lisPricePlanIds,
            CancellationToken cancellationToken = default)
        {
            try
            {
                await SetupSystemUserContextAsync();

                // A null list is treated as an empty desired set, and duplicate ids are collapsed
                // so the diff counts each plan once.
                var desired = (lisPricePlanIds ?? new List<int>()).Distinct().ToList();
                // Only links whose IsDeleted is not DeletedFlag count as current links, so
                // logically deleted rows are ignored by the diff.
                var linkedPricePlanIds = UnitOfWork.PricePlanHospitalBranch
                    .GetWhere(x => x.HospitalBranchId == lisHospitalBranchId && x.IsDeleted != DeletedFlag)
                    .Select(x => x.PricePlanId)
                    .Distinct()
                    .ToList();

                // Example: desired {1, 2, 3} and linked {2, 4} give toLink {1, 3} and toUnlink
                // {4}, and the outcome reports 2 linked and 1 unlinked.
                var toLink = desired.Except(linkedPricePlanIds).ToList();
                var toUnlink = linkedPricePlanIds.Except(desired).ToList();
                // When the sets already match, SavePricePlan is not called at all and the outcome
                // is (0, 0).
                if (toLink.Count == 0 && toUnlink.Count == 0)
                {
                    _logger.LogInformation(
                        "ACL Adapter: Branch {LisBranchId} price plan links already up to date ({Count} plans)",
                        lisHospitalBranchId, linkedPricePlanIds.Count);
                    return Result.Ok(new BranchPricePlansSyncOutcome(0, 0));
                }

                var hospitalBranchCoreService =
                    LazyServiceProvider.LazyGetRequiredService<HospitalBranchCoreService>();

                // SavePricePlan receives the full desired set as comma-joined ids, for example
                // "1,2,3", not the diff, so the core service applies both links and unlinks in one
                // call.
                var isSaved = hospitalBranchCoreService.SavePricePlan(
                    lisHospitalBranchId, string.Join(",", desired));
                if (!isSaved)
                {
                    _logger.LogError("ACL Adapter: SavePricePlan failed for branch {LisBranchId} with {Count} price plans",
                        lisHospitalBranchId, desired.Count);
                    return Result.Fail<BranchPricePlansSyncOutcome>(
                        _localizer["Branch:BranchPricePlansSyncFailed", lisHospitalBranchId]);
                }

                _logger.LogInformation(
                    "ACL Adapter: Branch {LisBranchId} price plan links updated, linked {Linked}, unlinked {Unlinked}",
                    lisHospitalBranchId, toLink.Count, toUnlink.Count);

                // The counts come from the diff computed before saving, not from anything
                // SavePricePlan returns.
                return Result.Ok(new BranchPricePlansSyncOutcome(toLink.Count, toUnlink.Count));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "ACL Adapter: Error syncing price plans of branch {LisBranchId}", lisHospitalBranchId);
                return Result.Fail<BranchPricePlansSyncOutcome>(
                    new Error(_localizer["Branch:BranchPricePlansSyncFailed", lisHospitalBranchId]).CausedBy(ex));
            }
        }

        /// <summary>
        /// Access to LIS unit of work for repositories
        /// </summary>
        private IUnitOfWork UnitOfWork =>
            LazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();
    }
}
