using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// واجهة ترجمة بيانات المستخدمين بين النظام الخارجي ونظام LIS في الـ Anti Corruption Layer.
    /// 
    /// توفر هذه الواجهة طرق ترجمة لبيانات المستخدمين، تشمل:
    /// - تحويل بيانات إنشاء وتحديث المستخدمين بصيغة قابلة للتوافق مع نظام LIS.
    /// - تحويل نتائج عمليات إنشاء وتحديث المستخدمين.
    /// </summary>
    public interface IUserTranslator
    {
        /// <summary>
        /// تحويل بيانات إنشاء المستخدم من الصيغة الخارجية إلى UserDTO الخاص بنظام LIS.
        /// </summary>
        Task<Result<(UserResultDto ResultDto, UserDTO UserDto)>> TranslateUserAsync(ExternalCreateUserDto externalCreateDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// تحويل بيانات تحديث المستخدم من الصيغة الخارجية إلى UserDTO الخاص بنظام LIS.
        /// </summary>
        Task<Result<UserDTO>> TranslateUpdateUserAsync(ExternalUpdateUserDto externalUpdateDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// تحويل نتائج إنشاء المستخدم بين صيغة UserResultDto و صيغة UserDTO الداخلية لنظام LIS.
        /// </summary>
        Task<Result<UserResultDto>> TranslateUserResultAsync(UserResultDto resultDto, UserDTO userDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// تحويل نتائج تحديث المستخدم بين صيغة UserResultDto و صيغة UserDTO الداخلية لنظام LIS.
        /// </summary>
        Task<Result<UserResultDto>> TranslateUpdateUserResultAsync(UserResultDto resultDto, UserDTO userDto, CancellationToken cancellationToken = default);
    }
}
