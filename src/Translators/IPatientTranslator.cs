using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using System.Threading;
using System.Threading.Tasks;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// واجهة ترجمة بيانات المرضى بين النظام الخارجي ونظام LIS
    /// تحتوي على وظائف لإنشاء وتحديث المرضى في النظامين
    /// </summary>
    public interface IPatientTranslator
    {
        /// <summary>
        /// Translates external patient data for creation, returning both the outward result DTO and
        /// the LIS PatientDTO so both can be carried to the next step.
        /// </summary>
        Task<Result<(CreatePatientResultDto result, PatientDTO patientDto)>> TranslatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Fills the creation result DTO from the PatientDTO as handled by LIS, for return to the
        /// external system.
        /// </summary>
        Task<Result<CreatePatientResultDto>> TranslatePatientResultAsync(CreatePatientResultDto resultDto, PatientDTO patientDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Update counterpart of the creation result translation, producing UpdatePatientResultDto
        /// from the LIS PatientDTO.
        /// </summary>
        Task<Result<UpdatePatientResultDto>> TranslateUpdatePatientResultAsync(UpdatePatientResultDto resultDto, PatientDTO patientDto, CancellationToken cancellationToken = default);

        /// <summary>
        ///  ترجمة البيانات الواردة من النظام الخارجي إلى صيغة PatientDTO
        ///  المستخدمة في نظام Lis  قصد عملية التحديث
        /// </summary>
        Task<Result<PatientDTO>> TranslateUpdatePatientAsync(ExternalPatientDto externalDto, CancellationToken cancellationToken = default);
    }
}
