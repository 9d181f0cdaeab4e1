using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// واجهة ترجمة بيانات الأطباء (Doctors) بين النظام الخارجي ونظام LIS.
    /// </summary>
    public interface IDoctorTranslator
    {
		       /// <summary>
        /// تقوم بإنشاء كائن DoctorDTO يمثل الطبيب داخل نظام LIS بناءً على البيانات الخارجية.
        /// تستخدم عند تصدير الطبيب من مصدر خارجي إلى داخل نظام LIS.
        /// </summary>
        Task<Result<DoctorDTO>> TranslateForCreateDoctorAsync(CreateExternalDoctorDto externalDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Builds the LIS DoctorDTO for an edit, taking UpdateExternalDoctorDto rather than the
        /// create DTO used by the method above.
        /// </summary>
        Task<Result<DoctorDTO>> TranslateForEditDoctorAsync(UpdateExternalDoctorDto externalDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Maps the LIS registration status, together with the doctor DTO, into a FluentResults
        /// Result for the caller.
        /// </summary>
        Result TranslateResult(RegisterDoctorStatus status, DoctorDTO doctorDto);
    }
}
