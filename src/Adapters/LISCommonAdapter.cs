/*
 * Base class for the LIS adapters that shares a lazy service provider and a step that puts the
 * system user into the current session before LIS domain calls. Derived adapters call
 * SetupSystemUserContextAsync at the start of each operation. It loads the session for the id from
 * GetSystemUserId and applies it to the SessionUserDTO returned by the provider. Any failure is
 * only logged, so callers carry on.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using GARDENOR.Common.ServiceContracts.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace GARDENOR.LIS.AntiCorruption.Adapters
{
    /// <summary>
    /// Common services Adaptor class
    /// </summary>
    public abstract class LISCommonAdapter : ITransientDependency
    {
        private readonly ILogger<LISCommonAdapter> _logger;
        /// <summary>
        /// Shared with derived classes, which resolve their services through it rather than through
        /// constructor injection.
        /// </summary>
        protected readonly IAbpLazyServiceProvider LazyServiceProvider;

        protected LISCommonAdapter(ILogger<LISCoreAdapter> logger, IAbpLazyServiceProvider lazyServiceProvider)
        {
            _logger = logger;
            LazyServiceProvider = lazyServiceProvider;
        }

        protected T LazyGetRequiredService<T>() => LazyServiceProvider.LazyGetRequiredService<T>();

        /// <summary>
        /// Setup system user context for LIS domain operations
        /// </summary>
        protected virtual async Task SetupSystemUserContextAsync()
        {
            // Errors here are logged as warnings and not rethrown, so the calling operation runs
            // with whatever user context was already present.
            try
            {
                var currentUser = LazyServiceProvider.LazyGetRequiredService<SessionUserDTO>();
                var authService = LazyServiceProvider.LazyGetRequiredService<IAuthorizationUtilityService>();

                var systemUserId = GetSystemUserId();
                var userSession = await authService.GetUserSessionAsync(systemUserId);
                // A missing session leaves the current user unchanged and is logged as a warning
                // rather than treated as an error.
                if (userSession != null)
                {
                    currentUser.Change(userSession);
                    _logger.LogDebug("ACL Adapter: Set user context to system user {UserId}", systemUserId);
                }
                else
                {
                    _logger.LogWarning("ACL Adapter: Could not load system user session for user {UserId}", systemUserId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "ACL Adapter: Error setting up user context, continuing without user context");
            }
        }

        /// <summary>
        /// Get the system user ID to use for ACL operations
        /// </summary>
        protected virtual int GetSystemUserId()
        {
            // A fixed id; derived classes can override this method to use a different system user.
            return 3;
        }
    }
}
