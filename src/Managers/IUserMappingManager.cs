using FluentResults;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using GARDENOR.LIS.AntiCorruption.Entities;

namespace GARDENOR.LIS.AntiCorruption.Managers
{
    /// <summary>
    /// إدارة عمليات ربط المستخدمين الخارجيين بالمستخدمين الداخليين في نظام LIS
    /// تدعم عمليات الاسترجاع والإنشاء والتعديل والحذف
    /// </summary>
    public interface IUserMappingManager
    {
        /// <summary>
        /// Retrieves a single mapping record based on its database ID key
        /// </summary>
        Task<Result<UserMappingEntity>> GetAsync(Guid id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new user mapping
        /// </summary>
        Task<Result<UserMappingEntity>> CreateAsync(CreateUserMappingArgs args, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates an existing mapped user
        /// </summary>
        Task<Result<UserMappingEntity>> UpdateAsync(Guid id, UpdateUserMappingArgs args, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a mapped user by their identifying ID
        /// </summary>
        Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a queryable of all user mappings
        /// </summary>
        Task<IQueryable<UserMappingEntity>> GetQueryableAsync();

        /// <summary>
        /// Fetches mapped users by the external user's unique identifier
        /// </summary>
        Task<Result<UserMappingEntity>> GetByExternalUserIdAsync(Guid externalUserId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Fetches mapped users by their given external user code
        /// </summary>
        Task<Result<UserMappingEntity>> GetByExternalUserCodeAsync(string externalUserCode, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves mapped users pertaining to a specific internal user
        /// </summary>
        Task<Result<UserMappingEntity>> GetByLisUserIdAsync(int lisUserId, CancellationToken cancellationToken = default);
    }
}
