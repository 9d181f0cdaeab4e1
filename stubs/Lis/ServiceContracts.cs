// Stand-in for the lab information system's service contracts (GARDENOR.Common.ServiceContracts),
// its modern core module and its analysis price plan repository contract. Not served by any
// registry; see README.md ("Stand-ins"). The services behind them are in Services.cs.
using CureMedLISv2.Common;
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Common.Helpers;
using CureMedLISv2.Data.Entity;
using Volo.Abp.Modularity;

namespace GARDENOR.Common.ServiceContracts
{
    public class GARDENORCommonServiceContractsModule : AbpModule
    {
    }

    /// <summary>
    /// Outcome of a create or edit: the row's id, and the reasons when it did not succeed.
    /// </summary>
    public class ServiceResult
    {
        public bool Succes { get; set; }
        public int Id { get; set; }
        public List<string> Messages { get; set; } = new();
    }
}

namespace GARDENOR.Common.ServiceContracts.Configuration
{
    public interface IConfigurationCoreService
    {
        Task<string> GetConfigurationValueAsync(string key);
    }
}

namespace GARDENOR.Common.ServiceContracts.Utilities
{
    public interface IAuthorizationUtilityService
    {
        Task<SessionUserDTO> GetUserSessionAsync(int userId);
    }
}

namespace GARDENOR.Common.ServiceContracts.Doctor
{
    public interface IDoctorCoreService
    {
        Task<ServiceResult> CreateDoctorAsync(DoctorDTO doctor);
        Task<ServiceResult> EditDoctorAsync(DoctorDTO doctor);
    }
}

namespace GARDENOR.Common.ServiceContracts.Patient
{
    public interface IPatientCoreService
    {
        Task<ServiceResult> CreatePatientAsync(PatientDTO patient);
        Task<ServiceResult> EditPatientAsync(PatientDTO patient);
    }
}

namespace GARDENOR.Common.ServiceContracts.Analysis
{
    public interface IAnalysisCoreService
    {
        SessionUserDTO CurrentUser { get; }
        Task<(int AnalysisId, string Message)> AddAnalysis(AnalysisDTO analysis, ResourceManagerTranslator translator);
        Task<(bool Succeeded, string Message)> EditAnalysis(AnalysisDTO analysis, ResourceManagerTranslator translator);
        Task<DeleteStatusViewModel> DeleteAnalysisList(List<int> analysisIds);
    }
}

namespace GARDENOR.Common.ServiceContracts.SampleType
{
    public interface ISampleTypeCoreService
    {
        Task<bool> AddSampleTypeAsync(SampleTypeDTO sampleType);
    }
}

namespace GARDENOR.Common.ServiceContracts.Test
{
    public interface ITestCoreService
    {
        Task<bool> AddTestAsync(TestDTO test);
    }
}

namespace GARDENOR.Common.ServiceContracts.VisitLifecycle
{
    public interface IVisitLifecycleService
    {
        Task<RegisterVisitStatus> AddNewVisitAsync(AddVisitDTO visit, ResourceManagerTranslator alLangResManager,
            bool isCheckSecurity, bool isClearHisCodeInCaseOfExistence);

        Task<RegisterVisitStatus> UpdateVisitAsync(long visitId, int pricePlanId, int paymentMethodId, string deletedAnalyses,
            bool isCheckSecurity, bool isRecalculatePrice, bool isUpdateSamples, bool isCancelOrder,
            List<SelectedAnalysisWithCountDTO> selectedAnalysesWithCount);

        Task<string> CancelVisitAsync(long visitId, string cancelReason);
    }
}

namespace GARDENOR.Common.ServiceContracts.VisitQuery
{
    public interface IVisitQueryService
    {
        Task<VisitDTO> GetVisitAsync(long visitId);
        Task<List<VisitAnalysis>> GetVisitAnalysisDetailsByVisitId(long visitId);
        Task<List<int>> GetSampleIdsAsync(long visitId);
        Task<ResultTimeLogDTO> GetVisitResultTimeLog(long visitId, ResourceManagerTranslator translator);
        Task<VisitMoneyDTO> GetMoneyAsync(long visitId, bool isDetailed);
    }
}

namespace GARDENOR.Common.ServiceContracts.VisitUpdate
{
    public interface IVisitUpdateService
    {
        Task<int> UpdateMoneyAsync(VisitMoneyDTO visitMoney);
    }
}

namespace GARDENOR.Common.ServiceContracts.Sample
{
    public interface ISampleLifecycleService
    {
        Task<bool> SuspendAsync(long visitId, int[] analysisIds, ResourceManagerTranslator translator);
    }
}

namespace GARDENOR.Common.ServiceContracts.VisitPricing
{
    public interface IVisitPricingService
    {
        Task<VisitPriceDTO> PriceCalcualtionAsync(int pricePlanId, int doctorId, List<SelectedAnalysisWithCountDTO> selectedAnalyses,
            string selectedServices, decimal discount, decimal extraCharge);
    }
}

namespace GARDENOR.Core.Modern
{
    public class GARDENORCoreModernModule : AbpModule
    {
    }
}

namespace GARDENOR.Data.Domain.AnalysisPricePlan
{
    public interface IAnalysisPricePlanRepository
    {
        Task<List<CureMedLISv2.Data.Entity.AnalysisPricePlan>> GetAnalysisPricePlanAsync(int pricePlanId, int hospitalBranchId, bool includeDeleted);
    }
}

namespace gardenor.lims
{
    public class ErrorDto
    {
        public string Message { get; set; }
    }

    public class ReasonDto
    {
    }

    public class SuccessDto
    {
    }

    /// <summary>
    /// A serializable outcome: failed or succeeded, with its reasons.
    /// </summary>
    public class ResultDto
    {
        public bool IsFailed { get; set; }
        public bool IsSuccess { get; set; }
        public List<ErrorDto> Errors { get; set; }
        public List<ReasonDto> Reasons { get; set; }
        public List<SuccessDto> Successes { get; set; }
    }

    public class ResultDto<T> : ResultDto
    {
        public T Value { get; set; }
        public T ValueOrDefault { get; set; }
    }
}
