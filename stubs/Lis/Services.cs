// Stand-in for the lab information system's core services (branches, doctors, patients, analyses,
// visits, pricing, printing, sessions): each reads and changes the in-memory LIS store.
// Not served by any registry; see README.md ("Stand-ins").
using System.Text.Json;
using CureMedLISv2.Common;
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Common.Helpers;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService;
using GARDENOR.Common.ServiceContracts;
using GARDENOR.Common.ServiceContracts.Analysis;
using GARDENOR.Common.ServiceContracts.Doctor;
using GARDENOR.Common.ServiceContracts.Patient;
using GARDENOR.Common.ServiceContracts.Sample;
using GARDENOR.Common.ServiceContracts.SampleType;
using GARDENOR.Common.ServiceContracts.Test;
using GARDENOR.Common.ServiceContracts.Utilities;
using GARDENOR.Common.ServiceContracts.VisitLifecycle;
using GARDENOR.Common.ServiceContracts.VisitPricing;
using GARDENOR.Common.ServiceContracts.VisitQuery;
using GARDENOR.Common.ServiceContracts.VisitUpdate;
using GARDENOR.Data.Domain.AnalysisPricePlan;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace CureMedLISv2.Core.WebCore
{
    public class WebCoreModule : AbpModule
    {
    }

    public class PrintCoreService : ITransientDependency
    {
        private readonly LisStore _store;

        public PrintCoreService(LisStore store)
        {
            _store = store;
        }

        /// <summary>
        /// A row per test of each live analysis of the visit (only the given analyses when any are
        /// given), with the test's stored result in the visit; null for an unknown visit.
        /// </summary>
        public Task<PrintDataDTO> GetVisitAnalysisReportDataAsync(string visitId, List<string> analysisIds, bool isPreview)
        {
            var visit = _store.Visit.FirstOrDefault(x => x.VisitId.ToString() == visitId);
            if (visit == null)
                return Task.FromResult<PrintDataDTO>(null);

            var rows =
                from visitAnalysis in _store.LiveVisitAnalyses(visit.VisitId)
                where (analysisIds == null || analysisIds.Count == 0 || analysisIds.Contains(visitAnalysis.AnalysisId.ToString()))
                join analysis in _store.Analysis on visitAnalysis.AnalysisId equals analysis.AnalysisId
                join analysisTest in _store.AnalysisTest on analysis.AnalysisId equals analysisTest.AnalysisId
                join test in _store.Test on analysisTest.TestId equals test.TestId
                let result = _store.VisitTestResult.FirstOrDefault(x => x.VisitId == visit.VisitId && x.TestId == test.TestId)
                select new VisitAnalysisReportDataDTO
                {
                    VisitId = visit.VisitId,
                    AnalysisId = analysis.AnalysisId,
                    AnalysisName = analysis.AnalysisName,
                    TestId = test.TestId,
                    TestName = test.Name,
                    TestDescription = test.Description,
                    TestResultTypeId = test.TestResultTypeId,
                    ResultId = result?.ResultId ?? 0,
                    Result = result?.Result,
                    AdditionalData = result?.AdditionalData
                };

            return Task.FromResult(new PrintDataDTO { VisitAnalysisReportData = rows.ToList() });
        }
    }
}

namespace CureMedLISv2.Core.WebCore.Services
{
    public class HospitalBranchCoreService : ITransientDependency
    {
        private readonly LisStore _store;

        public HospitalBranchCoreService(LisStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Returns the dto with its new branch id, or null when the name is empty.
        /// </summary>
        public Task<HospitalBranchDTO> AddHospitalBranch(HospitalBranchDTO dto)
        {
            if (string.IsNullOrWhiteSpace(dto.Name))
                return Task.FromResult<HospitalBranchDTO>(null);

            var branch = new HospitalBranch { Name = dto.Name, HospitalId = dto.HospitalId, WorkingDaysText = dto.WorkingDaysText };
            dto.HospitalBranchId = (int)_store.HospitalBranch.AddNew(branch);
            return Task.FromResult(dto);
        }

        /// <summary>
        /// Returns "" on success, otherwise the reason.
        /// </summary>
        public string EditHospitalBranch(HospitalBranchDTO dto)
        {
            var branch = _store.HospitalBranch.FirstOrDefault(x => x.HospitalBranchId == dto.HospitalBranchId);
            if (branch == null)
                return $"Hospital branch {dto.HospitalBranchId} was not found.";

            branch.Name = dto.Name;
            branch.HospitalId = dto.HospitalId;
            branch.WorkingDaysText = dto.WorkingDaysText;
            return string.Empty;
        }

        /// <summary>
        /// Makes the branch's live price plan links exactly the given comma-separated plan ids.
        /// </summary>
        public bool SavePricePlan(int hospitalBranchId, string pricePlanIds)
        {
            if (_store.HospitalBranch.All(x => x.HospitalBranchId != hospitalBranchId))
                return false;

            var desired = pricePlanIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
            var links = _store.PricePlanHospitalBranch.Where(x => x.HospitalBranchId == hospitalBranchId && x.IsDeleted != 1).ToList();
            foreach (var link in links.Where(x => !desired.Contains(x.PricePlanId)))
                link.IsDeleted = 1;

            foreach (var pricePlanId in desired.Where(id => links.All(x => x.PricePlanId != id)))
                _store.PricePlanHospitalBranch.AddNew(new PricePlanHospitalBranch { HospitalBranchId = hospitalBranchId, PricePlanId = pricePlanId });

            return true;
        }
    }

    public class AuthorizationUtilityService : IAuthorizationUtilityService, ITransientDependency
    {
        private readonly LisStore _store;

        public AuthorizationUtilityService(LisStore store)
        {
            _store = store;
        }

        public Task<SessionUserDTO> GetUserSessionAsync(int userId)
        {
            var user = _store.User.FirstOrDefault(x => x.UserId == userId && x.IsDeleted != 1);
            return Task.FromResult(user == null ? null : new SessionUserDTO { UserId = user.UserId });
        }
    }

    public class DoctorCoreService : IDoctorCoreService, ITransientDependency
    {
        private readonly LisStore _store;

        public DoctorCoreService(LisStore store)
        {
            _store = store;
        }

        public Task<ServiceResult> CreateDoctorAsync(DoctorDTO dto)
        {
            if (string.IsNullOrWhiteSpace(dto.DoctorName))
                return Task.FromResult(new ServiceResult { Messages = { "The doctor's name is required." } });

            var id = _store.Doctor.AddNew(new Doctor { DoctorName = dto.DoctorName });
            return Task.FromResult(new ServiceResult { Succes = true, Id = (int)id });
        }

        public Task<ServiceResult> EditDoctorAsync(DoctorDTO dto)
        {
            var doctor = _store.Doctor.FirstOrDefault(x => x.DocotorId == dto.DoctorId);
            if (doctor == null)
                return Task.FromResult(new ServiceResult { Messages = { $"Doctor {dto.DoctorId} was not found." } });

            doctor.DoctorName = dto.DoctorName;
            return Task.FromResult(new ServiceResult { Succes = true, Id = doctor.DocotorId });
        }
    }

    public class PatientCoreService : IPatientCoreService, ITransientDependency
    {
        private readonly LisStore _store;

        public PatientCoreService(LisStore store)
        {
            _store = store;
        }

        /// <summary>
        /// A new patient's HIS code is "P" followed by its id.
        /// </summary>
        public Task<ServiceResult> CreatePatientAsync(PatientDTO dto)
        {
            var patient = new Patient { PatientName = dto.PatientName };
            var id = _store.Patient.AddNew(patient);
            patient.HISCode = "P" + id;
            return Task.FromResult(new ServiceResult { Succes = true, Id = (int)id });
        }

        public Task<ServiceResult> EditPatientAsync(PatientDTO dto)
        {
            var patient = _store.Patient.FirstOrDefault(x => x.PatientId == dto.PatientId && x.IsDeleted != 1);
            if (patient == null)
                return Task.FromResult(new ServiceResult { Messages = { $"Patient {dto.PatientId} was not found." } });

            patient.PatientName = dto.PatientName;
            return Task.FromResult(new ServiceResult { Succes = true, Id = patient.PatientId });
        }
    }

    public class AnalysisCoreService : IAnalysisCoreService, ITransientDependency
    {
        private readonly LisStore _store;

        public AnalysisCoreService(LisStore store, SessionUserDTO currentUser)
        {
            _store = store;
            CurrentUser = currentUser;
        }

        public SessionUserDTO CurrentUser { get; }

        public Task<(int AnalysisId, string Message)> AddAnalysis(AnalysisDTO dto, ResourceManagerTranslator translator)
        {
            if (string.IsNullOrWhiteSpace(dto.AnalysisName))
                return Task.FromResult((0, "The analysis name is required."));

            if (!string.IsNullOrEmpty(dto.HISCode) && _store.Analysis.Any(x => x.IsDeleted != 1 && x.HISCode == dto.HISCode))
                return Task.FromResult((0, $"HIS code {dto.HISCode} is already in use."));

            var id = _store.Analysis.AddNew(new Analysis { AnalysisName = dto.AnalysisName, HISCode = dto.HISCode });
            return Task.FromResult(((int)id, string.Empty));
        }

        public Task<(bool Succeeded, string Message)> EditAnalysis(AnalysisDTO dto, ResourceManagerTranslator translator)
        {
            var analysis = _store.Analysis.FirstOrDefault(x => x.AnalysisId == dto.AnalysisId && x.IsDeleted != 1);
            if (analysis == null)
                return Task.FromResult((false, $"Analysis {dto.AnalysisId} was not found."));

            analysis.AnalysisName = dto.AnalysisName;
            analysis.HISCode = dto.HISCode;
            return Task.FromResult((true, string.Empty));
        }

        public Task<DeleteStatusViewModel> DeleteAnalysisList(List<int> analysisIds)
        {
            var status = new DeleteStatusViewModel();
            foreach (var id in analysisIds)
            {
                var analysis = _store.Analysis.FirstOrDefault(x => x.AnalysisId == id && x.IsDeleted != 1);
                if (analysis == null)
                {
                    status.Status = false;
                    status.MessagesList.Add($"Analysis {id} was not found.");
                    continue;
                }

                analysis.IsDeleted = 1;
            }

            return Task.FromResult(status);
        }
    }

    public class SampleTypeCoreService : ISampleTypeCoreService, ITransientDependency
    {
        private readonly LisStore _store;

        public SampleTypeCoreService(LisStore store)
        {
            _store = store;
        }

        public Task<bool> AddSampleTypeAsync(SampleTypeDTO dto)
        {
            _store.SampleType.AddNew(new SampleType { SampleTypeName = dto.SampleTypeName, SampleContainerId = dto.SampleContainerId });
            return Task.FromResult(true);
        }
    }

    public class TestCoreService : ITestCoreService, ITransientDependency
    {
        private readonly LisStore _store;

        public TestCoreService(LisStore store)
        {
            _store = store;
        }

        public Task<bool> AddTestAsync(TestDTO dto)
        {
            _store.Test.AddNew(new Test
            {
                Name = dto.Name,
                Description = dto.Description,
                SampleTypeId = dto.SampleTypeId,
                TestResultTypeId = dto.TestResultTypeId,
                IsDeleted = dto.IsDeleted
            });
            return Task.FromResult(true);
        }
    }

    public class VisitLifecycleService : IVisitLifecycleService, ITransientDependency
    {
        private readonly LisStore _store;

        public VisitLifecycleService(LisStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Adds the visit, an analysis row and a sample per selected analysis, and writes the new
        /// visit id and HIS code ("V" followed by the id) back into the dto.
        /// </summary>
        public Task<RegisterVisitStatus> AddNewVisitAsync(AddVisitDTO dto, ResourceManagerTranslator alLangResManager,
            bool isCheckSecurity, bool isClearHisCodeInCaseOfExistence)
        {
            if (dto.SelectedAnalysesWithCount == null || dto.SelectedAnalysesWithCount.Count == 0)
                return Task.FromResult(RegisterVisitStatus.Error);

            var visit = new Visit
            {
                PatientId = dto.Patient.PatientId,
                DoctorId = dto.Doctor?.DoctorId ?? 0,
                PricePlanId = dto.PricePlanId,
                HospitalBranchId = dto.HospitalBranchId,
                PaymentmethodId = dto.PaymentMethodId,
                PatientTotal = dto.VisitPrice?.PatientTotal ?? 0,
                PaidAmount = dto.VisitPrice?.PaidAmount ?? 0
            };
            _store.Visit.AddNew(visit);
            visit.HISCode = "V" + visit.VisitId;
            AddOrRecount(visit.VisitId, dto.SelectedAnalysesWithCount);

            dto.VisitId = visit.VisitId;
            dto.VisitHISCode = visit.HISCode;
            return Task.FromResult(RegisterVisitStatus.Ok);
        }

        /// <summary>
        /// Flags the analyses of <paramref name="deletedAnalyses"/> (<c>[{"f1":"analysisId","f2":"reason"}]</c>)
        /// deleted, then adds the selected analyses or sets their counts.
        /// </summary>
        public Task<RegisterVisitStatus> UpdateVisitAsync(long visitId, int pricePlanId, int paymentMethodId, string deletedAnalyses,
            bool isCheckSecurity, bool isRecalculatePrice, bool isUpdateSamples, bool isCancelOrder,
            List<SelectedAnalysisWithCountDTO> selectedAnalysesWithCount)
        {
            var visit = _store.Visit.FirstOrDefault(x => x.VisitId == visitId);
            if (visit == null)
                return Task.FromResult(RegisterVisitStatus.Error);

            visit.PricePlanId = pricePlanId;
            visit.PaymentmethodId = paymentMethodId;
            foreach (var deleted in JsonSerializer.Deserialize<List<Dictionary<string, string>>>(deletedAnalyses))
            {
                foreach (var row in _store.LiveVisitAnalyses(visitId).Where(x => x.AnalysisId.ToString() == deleted["f1"]))
                {
                    row.IsDeleted = 1;
                    row.DeleteReason = deleted["f2"];
                }
            }

            AddOrRecount(visitId, selectedAnalysesWithCount ?? new List<SelectedAnalysisWithCountDTO>());
            return Task.FromResult(RegisterVisitStatus.Ok);
        }

        /// <summary>
        /// Returns "" with the visit cancelled and its analyses flagged deleted, else the reason.
        /// </summary>
        public Task<string> CancelVisitAsync(long visitId, string cancelReason)
        {
            var visit = _store.Visit.FirstOrDefault(x => x.VisitId == visitId);
            if (visit == null)
                return Task.FromResult($"Visit {visitId} was not found.");

            visit.IsCancelled = true;
            visit.CancelReason = cancelReason;
            foreach (var row in _store.LiveVisitAnalyses(visitId))
                row.IsDeleted = 1;

            return Task.FromResult(string.Empty);
        }

        private void AddOrRecount(long visitId, List<SelectedAnalysisWithCountDTO> selected)
        {
            foreach (var analysis in selected)
            {
                var row = _store.LiveVisitAnalyses(visitId).FirstOrDefault(x => x.AnalysisId == analysis.AnalysisId);
                if (row != null)
                {
                    row.AnalysisCount = analysis.AnalysisCount;
                    continue;
                }

                row = new VisitAnalysis { VisitId = visitId, AnalysisId = analysis.AnalysisId, AnalysisCount = analysis.AnalysisCount };
                _store.Sample.AddNew(new Sample { VisitId = visitId, VisitAnalysisId = _store.VisitAnalysis.AddNew(row) });
            }
        }
    }

    public class VisitQueryService : IVisitQueryService, ITransientDependency
    {
        private readonly LisStore _store;

        public VisitQueryService(LisStore store)
        {
            _store = store;
        }

        public Task<VisitDTO> GetVisitAsync(long visitId)
        {
            var visit = _store.Visit.FirstOrDefault(x => x.VisitId == visitId);
            return Task.FromResult(visit == null ? null : new VisitDTO { VisitId = visit.VisitId, PaymentmethodId = visit.PaymentmethodId });
        }

        public Task<List<VisitAnalysis>> GetVisitAnalysisDetailsByVisitId(long visitId)
            => Task.FromResult(_store.LiveVisitAnalyses(visitId));

        public Task<List<int>> GetSampleIdsAsync(long visitId)
            => Task.FromResult(_store.Sample.Where(x => x.VisitId == visitId).Select(x => x.SampleId).ToList());

        public Task<ResultTimeLogDTO> GetVisitResultTimeLog(long visitId, ResourceManagerTranslator translator)
        {
            var log = _store.ResultTimeLog.FirstOrDefault(x => x.VisitId == visitId);
            return Task.FromResult(log == null
                ? null
                : new ResultTimeLogDTO
                {
                    Id = log.Id,
                    DelayTime = log.DelayTime,
                    ExpectedReadinessDate = log.ExpectedReadinessDate,
                    ResultTimeDetailsLog = _store.ResultTimeDetailsLog
                        .Where(x => x.ResultTimeLogId == log.Id)
                        .Select(x => new ResultTimeDetailsLogDTO
                        {
                            DetailsId = x.DetailsId,
                            Name = x.Name,
                            DelayStatus = x.DelayStatus,
                            ExpectedReadinessDate = x.ExpectedReadinessDate,
                            DelayTime = x.DelayTime,
                            DelayedMinutes = x.DelayedMinutes,
                            RequiredMinutes = x.RequiredMinutes
                        })
                        .ToList()
                });
        }

        /// <summary>
        /// What the patient still owes: the patient total less what is paid; null for an unknown visit.
        /// </summary>
        public Task<VisitMoneyDTO> GetMoneyAsync(long visitId, bool isDetailed)
        {
            var visit = _store.Visit.FirstOrDefault(x => x.VisitId == visitId);
            return Task.FromResult(visit == null ? null : new VisitMoneyDTO { VisitId = visitId, Money = visit.PatientTotal - visit.PaidAmount });
        }
    }

    public class VisitUpdateService : IVisitUpdateService, ITransientDependency
    {
        private readonly LisStore _store;

        public VisitUpdateService(LisStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Adds the amount to what the visit has paid: 1, or 0 for an unknown visit.
        /// </summary>
        public Task<int> UpdateMoneyAsync(VisitMoneyDTO visitMoney)
        {
            var visit = _store.Visit.FirstOrDefault(x => x.VisitId == visitMoney.VisitId);
            if (visit == null)
                return Task.FromResult(0);

            visit.PaidAmount += visitMoney.Amount;
            return Task.FromResult(1);
        }
    }

    public class SampleLifecycleService : ISampleLifecycleService, ITransientDependency
    {
        private readonly LisStore _store;

        public SampleLifecycleService(LisStore store)
        {
            _store = store;
        }

        public Task<bool> SuspendAsync(long visitId, int[] analysisIds, ResourceManagerTranslator translator)
        {
            if (_store.Visit.All(x => x.VisitId != visitId))
                return Task.FromResult(false);

            foreach (var row in _store.LiveVisitAnalyses(visitId).Where(x => analysisIds.Contains(x.AnalysisId)))
                row.IsSuspended = true;

            return Task.FromResult(true);
        }
    }

    public class VisitPricingService : IVisitPricingService, ITransientDependency
    {
        private readonly LisStore _store;

        public VisitPricingService(LisStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Totals of the plan's live prices times the counts, the patient's and the insurer's shares.
        /// </summary>
        public Task<VisitPriceDTO> PriceCalcualtionAsync(int pricePlanId, int doctorId, List<SelectedAnalysisWithCountDTO> selectedAnalyses,
            string selectedServices, decimal discount, decimal extraCharge)
        {
            var price = new VisitPriceDTO();
            foreach (var selected in selectedAnalyses)
            {
                var row = _store.AnalysisPricePlan.FirstOrDefault(x => x.PricePlanId == pricePlanId && x.AnalysisId == selected.AnalysisId && x.IsDeleted != 1);
                price.PatientTotal += (row?.PatientPrice ?? 0) * selected.AnalysisCount;
                price.InsuranceTotal += (row?.InsuranceCompanyPrice ?? 0) * selected.AnalysisCount;
            }

            price.RemainigAmount = price.PatientTotal;
            return Task.FromResult(price);
        }
    }

    public class AnalysisPricePlanRepository : IAnalysisPricePlanRepository, ITransientDependency
    {
        private readonly LisStore _store;

        public AnalysisPricePlanRepository(LisStore store)
        {
            _store = store;
        }

        /// <summary>
        /// The plan's live analysis prices when the plan is linked (live) to the branch, else none.
        /// </summary>
        public Task<List<AnalysisPricePlan>> GetAnalysisPricePlanAsync(int pricePlanId, int hospitalBranchId, bool includeDeleted)
        {
            var linked = _store.PricePlanHospitalBranch.Any(x => x.PricePlanId == pricePlanId && x.HospitalBranchId == hospitalBranchId && x.IsDeleted != 1);
            return Task.FromResult(linked
                ? _store.AnalysisPricePlan.Where(x => x.PricePlanId == pricePlanId && x.IsDeleted != 1).ToList()
                : new List<AnalysisPricePlan>());
        }
    }
}
