/*
 * Turns external user create and update requests into LIS user DTOs, using the user mapping
 * manager's lookup by external user id to decide what to build. For a create, an existing mapping
 * short-circuits into a result that carries the mapped LIS id and a null LIS DTO. Without a
 * mapping, the create returns a fresh LIS DTO plus a result that has no LIS id yet. For an update,
 * the mapping must already exist, because it supplies the LIS UserId. Exceptions are logged and
 * turned into failed Results, and the two result translators return the given result DTO as a
 * completed task.
 */
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Managers;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using FluentResults;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// Implementation of User Translator
    /// </summary>
    public class UserTranslator : IUserTranslator, ITransientDependency
    {
        private readonly ILogger<UserTranslator> _logger;
        /// <summary>
        /// This is the lookup both translate methods call, keyed by the external user id, to find
        /// an existing LIS user id.
        /// </summary>
        private readonly IUserMappingManager _userMappingManager;
        private readonly IBranchMappingManager _branchMappingManager;
        private readonly IAbpLazyServiceProvider _lazyServiceProvider;

        /// <summary>
        /// ABP's ITransientDependency marker registers this class as transient, so each resolution
        /// gets its own instance with these injected services.
        /// </summary>
        public UserTranslator(
            ILogger<UserTranslator> logger,
            IUserMappingManager userMappingManager,
            IBranchMappingManager branchMappingManager,
            IAbpLazyServiceProvider lazyServiceProvider)
        {
            _logger = logger;
            _userMappingManager = userMappingManager;
            _branchMappingManager = branchMappingManager;
            _lazyServiceProvider = lazyServiceProvider;
        }

        /// <summary>
        /// Translate external create user DTO to LIS user DTO
        /// </summary>
        /// <param name="externalCreateDto">External create user DTO</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Translated LIS user DTO</returns>
        public async Task<Result<(UserResultDto ResultDto, CureMedLISv2.Common.DTO.UserDTO? UserDto)>> TranslateUserAsync(ExternalCreateUserDto externalCreateDto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Check if user was already created
                var existingMapping = await _userMappingManager.GetByExternalUserIdAsync(externalCreateDto.ExternalUserId, cancellationToken);
                // A successful lookup means the external user is already mapped. The returned pair
                // then holds a null LIS DTO, which lets the caller tell this case apart from a new
                // user that needs creating.
                if (existingMapping.IsSuccess)
                {
                    _logger.LogInformation("Translator: User already mapped for ExternalUserId {ExternalUserId}, LisUserId {LisUserId}", externalCreateDto.ExternalUserId, existingMapping.Value.LisUserId);
                    var alreadyExistsResult = new UserResultDto
                    {
                        ExternalUserId = externalCreateDto.ExternalUserId,
                        ExternalUserCode = externalCreateDto.ExternalUserCode,
                        LisUserId = existingMapping.Value.LisUserId
                    };
                    // The cast to the nullable tuple type is needed so that null fits the second
                    // element of the declared return type.
                    return Result.Ok<(UserResultDto, CureMedLISv2.Common.DTO.UserDTO?)>((alreadyExistsResult, null));
                }

                // Translate to LIS user format
                var lisUserDto = new CureMedLISv2.Common.DTO.UserDTO
                {
                    UserName = externalCreateDto.Username,
                    FullName = externalCreateDto.FullName,
                    UserEmail = externalCreateDto.Email,
                    Phone = externalCreateDto.Phone,
                    Photo = externalCreateDto.Photo,
                     UserPassword = externalCreateDto.Password,
                     IsActive = externalCreateDto.IsActive
                };

                // LisUserId is not set here, unlike in the already-mapped branch. Only the
                // external id and code are carried forward alongside the new LIS DTO.
                var resultDto = new UserResultDto
                {
                    ExternalUserId = externalCreateDto.ExternalUserId,
                    ExternalUserCode = externalCreateDto.ExternalUserCode
                };

                return Result.Ok<(UserResultDto, CureMedLISv2.Common.DTO.UserDTO?)>((resultDto, lisUserDto));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Translator: Error translating user for ExternalUserId {ExternalUserId}", externalCreateDto.ExternalUserId);
                // The failure keeps only the exception message. The full exception, including its
                // stack trace, goes to the log above.
                return Result.Fail<(UserResultDto, CureMedLISv2.Common.DTO.UserDTO?)>(ex.Message);
            }
        }

        /// <summary>
        /// Translate external update user DTO to LIS user DTO
        /// </summary>
        /// <param name="externalUpdateDto">External update user DTO</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Translated LIS user DTO</returns>
        public async Task<Result<CureMedLISv2.Common.DTO.UserDTO>> TranslateUpdateUserAsync(ExternalUpdateUserDto externalUpdateDto, CancellationToken cancellationToken = default)
        {
            try
            {
                var existingMapping = await _userMappingManager.GetByExternalUserIdAsync(externalUpdateDto.ExternalUserId, cancellationToken);
                // Here a missing mapping is an error, the reverse of the create path. The mapping
                // manager's own errors are passed through unchanged in the failed Result.
                if (existingMapping.IsFailed)
                {
                    _logger.LogWarning("Translator: No mapping found for ExternalUserId {ExternalUserId}", externalUpdateDto.ExternalUserId);
                    return Result.Fail<CureMedLISv2.Common.DTO.UserDTO>(existingMapping.Errors);
                }

                // Unlike the create mapping, no password is copied. UserId comes from the stored
                // mapping, so it names the existing LIS user to update.
                var lisUserDto = new CureMedLISv2.Common.DTO.UserDTO
                {
                    UserName = externalUpdateDto.Username,
                    FullName = externalUpdateDto.FullName,
                    UserEmail = externalUpdateDto.Email,
                    Phone = externalUpdateDto.Phone,
                    Photo = externalUpdateDto.Photo,
                    IsActive = externalUpdateDto.IsActive,
                    UserId = existingMapping.Value.LisUserId
                };

                return Result.Ok(lisUserDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Translator: Error translating update user for ExternalUserId {ExternalUserId}", externalUpdateDto.ExternalUserId);
                return Result.Fail<CureMedLISv2.Common.DTO.UserDTO>(ex.Message);
            }
        }

        /// <summary>
        /// Translate LIS user result back to external format
        /// </summary>
        /// <param name="resultDto">User result DTO</param>
        /// <param name="userDto">User DTO</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Translated result</returns>
        public Task<Result<UserResultDto>> TranslateUserResultAsync(UserResultDto resultDto, CureMedLISv2.Common.DTO.UserDTO? userDto, CancellationToken cancellationToken = default)
        {
            try
            {
                // This returns the given resultDto unchanged, wrapped in an already-completed
                // task. No await is involved, so the method is not marked async.
                return Task.FromResult(Result.Ok(resultDto));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Translator: Error translating user result");
                return Task.FromResult(Result.Fail<UserResultDto>(ex.Message));
            }
        }

        /// <summary>
        /// This mirrors TranslateUserResultAsync for the update flow. It returns the given
        /// resultDto unchanged as a completed successful Result.
        /// </summary>
        public Task<Result<UserResultDto>> TranslateUpdateUserResultAsync(UserResultDto resultDto, CureMedLISv2.Common.DTO.UserDTO? userDto, CancellationToken cancellationToken = default)
        {
            try
            {
                return Task.FromResult(Result.Ok(resultDto));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Translator: Error translating update user result");
                return Task.FromResult(Result.Fail<UserResultDto>(ex.Message));
            }
        }
    }
}
