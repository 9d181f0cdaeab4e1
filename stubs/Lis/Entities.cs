// Stand-in for the lab information system (LIS) tables: each entity holds the fields the module and
// the stand-in services read; the first property is the row's id. IsDeleted 1 means deleted.
// Not served by any registry; see README.md ("Stand-ins").
namespace CureMedLISv2.Data.Entity;

public class ConfigurationValue
{
    public int ConfigurationValueId { get; set; }
    public string Key { get; set; }
    public string Value { get; set; }
}

public class HospitalBranch
{
    public int HospitalBranchId { get; set; }
    public string Name { get; set; }
    public int HospitalId { get; set; }
    public string WorkingDaysText { get; set; }
}

public class DepartmentHospitalBranch
{
    public int DepartmentHospitalBranchId { get; set; }
    public int DepartmentId { get; set; }
    public int HospitalBranchId { get; set; }
}

public class PricePlan
{
    public int PricePlanId { get; set; }
    public string Name { get; set; }
    public int InsuranceCompanyId { get; set; }
    public int CurrencyId { get; set; }
}

public class PricePlanHospitalBranch
{
    public int PricePlanHospitalBranchId { get; set; }
    public int HospitalBranchId { get; set; }
    public int PricePlanId { get; set; }
    public byte IsDeleted { get; set; }
}

public class AnalysisPricePlan
{
    public int AnalysisPricePlanId { get; set; }
    public int PricePlanId { get; set; }
    public int AnalysisId { get; set; }
    public decimal PatientPrice { get; set; }
    public decimal InsuranceCompanyPrice { get; set; }
    public decimal DefaultPatientPrice { get; set; }
    public decimal DefaultInsuranceCompanyPrice { get; set; }
    public byte IsDeleted { get; set; }
}

public class InsuranceCompany
{
    public int InsuranceCompanyId { get; set; }
    public string Name { get; set; }
    public int RegionId { get; set; }
    public bool IsActive { get; set; }
}

public class ContractCondition
{
    public int ContractConditionId { get; set; }
}

public class ContractTypeCondition
{
    public int ContractTypeId { get; set; }
}

public class Doctor
{
    public int DocotorId { get; set; }
    public string DoctorName { get; set; }
}

public class Title
{
    public byte TitleId { get; set; }
    public byte IsDeleted { get; set; }
}

public class Patient
{
    public int PatientId { get; set; }
    public string HISCode { get; set; }
    public string PatientName { get; set; }
    public byte IsDeleted { get; set; }
}

public class User
{
    public int UserId { get; set; }
    public string UserName { get; set; }
    public string FullName { get; set; }
    public bool IsActive { get; set; }
    public List<int> DepartmentHospitalBranchIds { get; set; } = new();
    public byte IsDeleted { get; set; }
}

public class Analysis
{
    public int AnalysisId { get; set; }
    public string AnalysisName { get; set; }
    public string HISCode { get; set; }
    public byte IsDeleted { get; set; }
}

public class SampleContainer
{
    public int SampleContainerId { get; set; }
    public byte IsDeleted { get; set; }
}

public class SampleType
{
    public int SampleTypeId { get; set; }
    public string SampleTypeName { get; set; }
    public int SampleContainerId { get; set; }
    public byte IsDeleted { get; set; }
}

public class ReportUnit
{
    public int ReportUnitId { get; set; }
    public byte IsDeleted { get; set; }
}

public class TestCategory
{
    public int TestCategoryId { get; set; }
    public byte IsDeleted { get; set; }
}

public class Group
{
    public int GroupId { get; set; }
    public byte IsDeleted { get; set; }
}

public class ReportType
{
    public int ReportTypeId { get; set; }
    public byte IsDeleted { get; set; }
}

public class Test
{
    public int TestId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int SampleTypeId { get; set; }
    public int TestResultTypeId { get; set; }
    public byte IsDeleted { get; set; }
}

public class AnalysisTest
{
    public int AnalysisTestId { get; set; }
    public int AnalysisId { get; set; }
    public int TestId { get; set; }
    public bool AutoSampling { get; set; }
}

public class ReferringFacility
{
    public int ReferringFacilityId { get; set; }
    public string Name { get; set; }
}

public class Visit
{
    public long VisitId { get; set; }
    public string HISCode { get; set; }
    public int PatientId { get; set; }
    public int DoctorId { get; set; }
    public int PricePlanId { get; set; }
    public int? HospitalBranchId { get; set; }
    public int PaymentmethodId { get; set; }
    public decimal PatientTotal { get; set; }
    public decimal PaidAmount { get; set; }
    public bool IsCancelled { get; set; }
    public string CancelReason { get; set; }
}

public class VisitAnalysis
{
    public long VisitAnalysisId { get; set; }
    public long VisitId { get; set; }
    public int AnalysisId { get; set; }
    public byte AnalysisCount { get; set; }
    public bool IsSuspended { get; set; }
    public string DeleteReason { get; set; }
    public byte IsDeleted { get; set; }
}

public class Sample
{
    public int SampleId { get; set; }
    public long VisitId { get; set; }
    public long VisitAnalysisId { get; set; }
}

/// <summary>
/// The stored result of one test in a visit.
/// </summary>
public class VisitTestResult
{
    public long ResultId { get; set; }
    public long VisitId { get; set; }
    public int TestId { get; set; }
    public string Result { get; set; }
    public string AdditionalData { get; set; }
}

public class ResultTimeLog
{
    public long Id { get; set; }
    public long VisitId { get; set; }
    public string DelayTime { get; set; }
    public DateTime? ExpectedReadinessDate { get; set; }
}

public class ResultTimeDetailsLog
{
    public long DetailsId { get; set; }
    public long ResultTimeLogId { get; set; }
    public string Name { get; set; }
    public string DelayStatus { get; set; }
    public DateTime? ExpectedReadinessDate { get; set; }
    public string DelayTime { get; set; }
    public int DelayedMinutes { get; set; }
    public int RequiredMinutes { get; set; }
}
