// Stand-in for the lab information system (LIS) data transfer objects: the fields the module reads
// or sets. Not served by any registry; see README.md ("Stand-ins").
using CureMedLISv2.Common;
using Volo.Abp.DependencyInjection;

namespace CureMedLISv2.Common.DTO;

/// <summary>
/// The user the LIS services work under, one per scope.
/// </summary>
public class SessionUserDTO : IScopedDependency
{
    public int UserId { get; set; }

    public void Change(SessionUserDTO session)
    {
        UserId = session.UserId;
    }
}

public class HospitalBranchDTO
{
    public int HospitalBranchId { get; set; }
    public string Name { get; set; }
    public int HospitalId { get; set; }
    public DateTime CreationDate { get; set; }
    public string WorkingDaysText { get; set; }
}

public class PricePlanDTO
{
    public int PricePlanId { get; set; }
    public string Name { get; set; }
    public int InsuranceCompanyId { get; set; }
    public int CurrencyId { get; set; }
    public decimal CoveragePercentage { get; set; }
    public decimal DefaultDiscountPercentage { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; }
    public bool NotificationSkipped { get; set; }
    public bool LockSyncWithParent { get; set; }
    public string HospitalBranchIds { get; set; }
}

public class AnalysisPricePlanDTO
{
    public int AnalysisPricePlanId { get; set; }
    public int PricePlanId { get; set; }
    public int AnalysisId { get; set; }
    public decimal PatientPrice { get; set; }
    public decimal InsuranceCompanyPrice { get; set; }
    public decimal DefaultPatientPrice { get; set; }
    public decimal DefaultInsuranceCompanyPrice { get; set; }
}

public class InsuranceCompanyDTO
{
    public int InsuranceCompanyId { get; set; }
    public string Name { get; set; }
    public int MaxTestPerPatient { get; set; }
    public int MaxTestPerClient { get; set; }
    public decimal MaxAmountPerUser { get; set; }
    public decimal MaxAmountPerClient { get; set; }
    public int RegionId { get; set; }
    public int ContractConditionId { get; set; }
    public int ContractTypeId { get; set; }
    public byte ContractAutoRenewel { get; set; }
    public DateTime ContractStartTime { get; set; }
    public DateTime ContractEndTime { get; set; }
    public string ContractPassword { get; set; }
    public decimal VisitMinimumPaidPercentage { get; set; }
    public bool IsActive { get; set; }
}

public class DoctorDTO
{
    public int DoctorId { get; set; }
    public string DoctorName { get; set; }
    public string Specialist { get; set; }
    public string Mobile { get; set; }
    public string Password { get; set; }
    public DateTime CreationDate { get; set; }
    public int CommesionTypeId { get; set; }
    public decimal CommesionValue { get; set; }
    public string Notes { get; set; }
}

public class PatientDTO
{
    public int PatientId { get; set; }
    public string HISCode { get; set; }
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string PatientName { get; set; }
    public DateTime DateOfBirth { get; set; }
    public byte GenderId { get; set; }
    public int RegionId { get; set; }
    public string ContactInfo { get; set; }
    public string IdentityNumber { get; set; }
    public int? PatientBloodTypeId { get; set; }
    public string Password { get; set; }
    public string Photo { get; set; }
    public byte? TitleId { get; set; }
}

public class UserDTO
{
    public int UserId { get; set; }
    public string UserName { get; set; }
    public string FullName { get; set; }
    public string UserEmail { get; set; }
    public string Phone { get; set; }
    public string Photo { get; set; }
    public string UserPassword { get; set; }
    public bool IsActive { get; set; }
}

public class UserBranchesDTO
{
    public int UserID { get; set; }

    /// <summary>
    /// JSON list of the department-branch rows the user may work in.
    /// </summary>
    public string DepartmentHospitalBranchIds { get; set; }
}

public class AnalysisDTO
{
    public int AnalysisId { get; set; }
    public string AnalysisName { get; set; }
    public string HISCode { get; set; }
    public AnalysisTypeEnum AnalysisType { get; set; }
    public int CreationUserId { get; set; }
    public bool IsActive { get; set; }
    public bool IsProfile { get; set; }
    public bool IsPrintable { get; set; }
    public string ChildAnalysisIds { get; set; }
    public string ChildAnalysisNames { get; set; }
}

public class SampleTypeDTO
{
    public string SampleTypeName { get; set; }
    public int SampleContainerId { get; set; }
    public int BarcodeLabelCount { get; set; }
}

public class TestDTO
{
    public string Name { get; set; }
    public string Description { get; set; }
    public int Printorder { get; set; }
    public int DecimalPlace { get; set; }
    public string HisCode { get; set; }
    public int TestDurationInMinutes { get; set; }
    public int ReportDurationInHours { get; set; }
    public int ReportUnitId { get; set; }
    public int TestCategoryId { get; set; }
    public int GroupId { get; set; }
    public DateTime CreationDate { get; set; }
    public byte IsDeleted { get; set; }
    public int SampleTypeId { get; set; }
    public int ReportTypeId { get; set; }
    public decimal TestRequiredAvrageVolume { get; set; }
    public byte IsCalculated { get; set; }
    public string CalculateFormula { get; set; }
    public bool IsActive { get; set; }
    public string DefaultResult { get; set; }
    public int TestResultTypeId { get; set; }
    public bool IsExternalText { get; set; }
    public bool IsPrintable { get; set; }
    public string Abbreviation { get; set; }
}

public class AnalysisTestDTO
{
    public int AnalysisId { get; set; }
    public bool AutoSampling { get; set; }
    public int TestId { get; set; }
}

public class SelectedAnalysisWithCountDTO
{
    public int AnalysisId { get; set; }
    public byte AnalysisCount { get; set; }
}

public class VisitPriceDTO
{
    public decimal PatientTotal { get; set; }
    public decimal InsuranceTotal { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal RemainigAmount { get; set; }
}

public class AddVisitDTO
{
    public long VisitId { get; set; }
    public string VisitHISCode { get; set; }
    public PatientDTO Patient { get; set; }
    public DoctorDTO Doctor { get; set; }
    public string SelectedAnalyses { get; set; }
    public List<SelectedAnalysisWithCountDTO> SelectedAnalysesWithCount { get; set; }
    public string SelectedServices { get; set; }
    public string StatAnalyses { get; set; }
    public int? HospitalBranchId { get; set; }
    public int? ReferringFacilityId { get; set; }
    public int PaymentMethodId { get; set; }
    public PaymentmethodEnum PaymentMethod { get; set; }
    public int PricePlanId { get; set; }
    public int InsuranceCompanyId { get; set; }
    public string VisitComment { get; set; }
    public string VisitClincalHistory { get; set; }
    public string VisitAnalysesQuestion { get; set; }
    public VisitPriceDTO VisitPrice { get; set; }
}

public class VisitDTO
{
    public long VisitId { get; set; }
    public int PaymentmethodId { get; set; }
}

public class VisitMoneyDTO
{
    public long VisitId { get; set; }

    /// <summary>
    /// What the patient still owes on the visit.
    /// </summary>
    public decimal Money { get; set; }

    /// <summary>
    /// The amount to collect.
    /// </summary>
    public decimal Amount { get; set; }
}

public class ResultTimeLogDTO
{
    public long Id { get; set; }
    public string DelayTime { get; set; }
    public DateTime? ExpectedReadinessDate { get; set; }
    public List<ResultTimeDetailsLogDTO> ResultTimeDetailsLog { get; set; }
}

public class ResultTimeDetailsLogDTO
{
    public long DetailsId { get; set; }
    public string Name { get; set; }
    public string DelayStatus { get; set; }
    public DateTime? ExpectedReadinessDate { get; set; }
    public string DelayTime { get; set; }
    public int DelayedMinutes { get; set; }
    public int RequiredMinutes { get; set; }
}

public class PrintDataDTO
{
    public List<VisitAnalysisReportDataDTO> VisitAnalysisReportData { get; set; }
}

/// <summary>
/// One report row: a test of an analysis of a visit, with its stored result.
/// </summary>
public class VisitAnalysisReportDataDTO
{
    public int ReportTypeId { get; set; }
    public string ReportTypeName { get; set; }
    public int ReportTypeFontSize { get; set; }
    public int CategoryFontSize { get; set; }
    public int ResultsFontSize { get; set; }
    public int maxTestsPerReport { get; set; }
    public int TestCategoryId { get; set; }
    public string TestCategoryName { get; set; }
    public int TestCategorySortOrder { get; set; }
    public long VisitId { get; set; }
    public int AnalysisId { get; set; }
    public int TestId { get; set; }
    public string TestName { get; set; }
    public string AnalysisName { get; set; }
    public string TestDescription { get; set; }
    public int TestPrintorder { get; set; }
    public int DecimalPlace { get; set; }
    public int TestResultTypeId { get; set; }
    public string TestHisCode { get; set; }
    public int TestDurationInMinutes { get; set; }
    public int ReportDurationInHours { get; set; }
    public bool TestIsPrintable { get; set; }
    public long SampleId { get; set; }
    public long ResultId { get; set; }
    public long TestSampleId { get; set; }
    public int TestStatusId { get; set; }
    public string ResultFlags { get; set; }
    public string Result { get; set; }
    public string TextResult { get; set; }
    public decimal? HighRange { get; set; }
    public decimal? LowRange { get; set; }
    public decimal? PanicHighRange { get; set; }
    public decimal? PanicLowRange { get; set; }
    public string ResultComment { get; set; }
    public string AdditionalData { get; set; }
    public bool ResultIsPrintable { get; set; }
    public string TextRange { get; set; }
    public DateTime? ResultCreationDate { get; set; }
    public int? ResultCreationUserId { get; set; }
    public int? ResultUpdateUserId { get; set; }
    public DateTime? ResultUpdateDate { get; set; }
    public int? RangeFlagId { get; set; }
    public string RangeFlagName { get; set; }
    public bool RangeFlagIsPrintable { get; set; }
    public int? ReportUnitId { get; set; }
    public string ReportUnitName { get; set; }
    public DateTime? CollectionDate { get; set; }
    public string DoctorName { get; set; }
    public DateTime? VisitDate { get; set; }
    public string RegistrationDepartment { get; set; }
    public string RegistrationBranch { get; set; }
    public string InsuranceCompanyName { get; set; }
    public string PricePlanName { get; set; }
    public string ValidationUser { get; set; }
    public string PrintedBy { get; set; }
    public string ReviewedBy { get; set; }
}
