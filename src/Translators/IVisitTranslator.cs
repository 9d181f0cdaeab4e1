using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs;
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using gardenor.lims;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// واجهة ترجمة بيانات الزيارات بين الأنظمة
    /// تقوم بترجمة البيانات الخارجية إلى هياكل البيانات الداخلية
    /// </summary>
    public interface IVisitTranslator
    {
        /// <summary>
        /// ترجمة بيانات الزيارة الخارجية إلى هيكل بيانات الزيارة الداخلي
        /// </summary>
        /// <param name="externalDto">بيانات الزيارة الخارجية</param>
        /// <param name="cancellationToken">توكن الإلغاء</param>
        /// <returns>نتيجة يتضمن AddVisitDTO المترجم</returns>
        Task<Result<AddVisitDTO>> TranslateAsync(ExternalVisitDto externalDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// ترجمة نتيجة التسجيل إلى نتيجة مترجمة
        /// </summary>
        /// <param name="status">نتيجة التسجيل</param>
        /// <param name="visitDto">بيانات الزيارة المسجلة</param>
        /// <returns>نتيجة مترجمة مع ExternalLisVisitServiceDto</returns>
        Result<ExternalLisVisitServiceDto> TranslateResult(RegisterVisitStatus status, AddVisitDTO visitDto);

        /// <summary>
        /// Converts an external cancellation request into the LIS CancelVisitAnalysisDto.
        /// </summary>
        Task< Result<CancelVisitAnalysisDto>> TranslateCancelAsync(ExternalCancelVisitAnalysisDto input);
        /// <summary>
        /// Converts external visit services into LIS analyses selected with counts, for adding to a
        /// visit.
        /// </summary>
        Task< Result<List<SelectedAnalysisWithCountDTO>>> TranslateAddVisitAnalysesAsync(List<ExternalVisitServiceDto> input);

        /// <summary>
        /// Builds the outward cancellation result from the LIS status and the original request; it
        /// returns a plain DTO, not a Result.
        /// </summary>
        CancelVisitAnalysisResultDto TranslateCancelResult(RegisterVisitStatus visitStatus, ExternalCancelVisitAnalysisDto input);
        /// <summary>
        /// Runs inside the caller's unit of work; on success yields a long identifier and a list of
        /// int identifiers for the suspension.
        /// </summary>
        Task<Result<(long LisVisitId, List<int> AnalysisIds)>> ValidateAndTranslateSuspendVisitAsync(SuspendVisitDto suspendVisitDto, IUnitOfWork unitOfWork, CancellationToken cancellationToken = default);
        /// <summary>
        /// Wraps the LIS time log in a ResultDto rather than a FluentResults Result, unlike the
        /// neighbouring methods.
        /// </summary>
        ResultDto<ResultVisitTimeLogDTO> TranslateResultVisitTimeLog(ResultTimeLogDTO timeLog);

        /// <summary>
        /// Async variant mapping a registration status to a Result without a visit payload.
        /// </summary>
        Task<Result> TranslateResultAsync(RegisterVisitStatus status);
        Task<Result<int>> GetPricePlanDefaultAsync();
        /// <summary>
        /// Looks up the price plan id linked to an external coverage plan; GetPricePlanDefaultAsync
        /// above gives the default id.
        /// </summary>
        Task<Result<int>> GetPricePlanForCoveragePlanAsync(Guid coveragePlanId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks requested services against the price plan in effect and reports which are valid.
        /// </summary>
        Task<Result<CheckServicesValidityResultDto>> CheckServicesAgainstEffectivePricePlanAsync(CheckServicesValidityDto input, CancellationToken cancellationToken = default);
        /// <summary>
        /// Looks up a service by its code and returns an int when the service is found.
        /// </summary>
        Task<Result<int>> CheckSeviceIsExitByServiceCode(string serviceCode);
        /// <summary>
        /// Gathers the money figures for a visit identified by its long id.
        /// </summary>
        Task<Result<VisitMoneyDTO>> CollectMoneyAsync(long visitId);

        /// <summary>
        /// تحويل طلب طباعة التقرير إلى مفتاح المكتبة وقائمة معرفات VisitAnalysisId.
        /// </summary>
        Task<Result<(string VisitCode, List<string> AnalysesCodes)>> TranslatePrintReportAsync(ExternalPrintReportDto input);

        /// <summary>
        /// تحويل نتيجة التقرير إلى الشكل الخارجي
        /// </summary>
        Result<List<PrintResultObject>> TranslatePrintReportResult(PrintDataDTO printDataDTO);

        /// <summary>
        /// Pulls per-analysis test results out of the same PrintDataDTO used for the printed report
        /// result.
        /// </summary>
        Result<List<VisitAnalysisTestResultDto>> TranslateVisitAnalysisTestResultData(PrintDataDTO printDataDTO);
    }
}
