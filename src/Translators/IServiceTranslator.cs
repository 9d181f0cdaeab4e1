using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using CureMedLISv2.Common.DTO;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// واجهة ترجمة البيانات المتعلقة بالخدمات الخارجية (External Services)
    /// داخل الـ Anti Corruption Layer في نظام LIS.
    ///
    /// الهدف:
    /// ترجمة طلبات الإدخال المقدمة باستخدام صيغة `TranslateAddAnalysesAsync` و `TranslateUpdateAnalysesAsync`
    /// إلى صيغة الـ DTO الخاصة بنظام LIS (AnalysisDTO) لإضافة أو تحديث تحليل جديد.
    /// </summary>
    public interface IServiceTranslator
    {
        /// <summary>
        /// ترجمة البيانات الخاصة بالخدمة الأساسية (Parent Service) و قائمة الـ Child Analyses المرسلة
        /// لإرساء عملية الإضافة أو التحديث داخل نظام LIS.
        /// </summary>
        /// <param name="input">
        /// البيانات الخاصة بالخدمة (Parent Service) و قائمة الـ Child Analyses 
        /// التي سيتم ترجمتها.
        /// </param>
        /// <returns>
        /// <see cref="AnalysisDTO"/> الذي يحتوي على البيانات المترجمة واللازمة لتنفيذ أمر الإضافة أو التحديث داخل نظام LIS.
        /// </returns>
        Task<Result<AnalysisDTO>> TranslateAddAnalysesAsync(AddExternalServiceDto input, List<ExternalServiceMappingEntity> children = null);


        /// <summary>
        /// Update counterpart of TranslateAddAnalysesAsync; children is optional and defaults to
        /// null, as in the add translation.
        /// </summary>
        Task<Result<AnalysisDTO>> TranslateUpdateAnalysesAsync(UpdateExternalServiceDto input, List<ExternalServiceMappingEntity> children = null);
    }
}
