using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;
using CureMedLISv2.Common.DTO;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// واجهة ترجمة بيانات الفروع (Branches) بين النظام الخارجي ونظام LIS.
    /// </summary>
    public interface IBranchTranslator
    {
		       /// <summary>
        /// تقوم بإنشاء كائن HospitalBranchDTO يمثل الفرع داخل نظام LIS بناءً على البيانات الخارجية.
        /// تستخدم عند تصدير الفرع من مصدر خارجي إلى داخل نظام LIS.
        /// </summary>
        Task<Result<HospitalBranchDTO>> TranslateForCreateBranchAsync(ExternalBranchDto externalDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Builds the LIS branch DTO from external data for editing an existing branch, the
        /// counterpart of the create translation above, taking the same ExternalBranchDto.
        /// </summary>
        Task<Result<HospitalBranchDTO>> TranslateForEditBranchAsync(ExternalBranchDto externalDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Turns the LIS success flag and optional error message into a FluentResults Result;
        /// errorMessage defaults to null when none is given.
        /// </summary>
        Result TranslateResult(bool success, string errorMessage = null);
    }
}
