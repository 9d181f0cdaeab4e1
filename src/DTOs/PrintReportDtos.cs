namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>A request from the external system to print an order's report.</summary>
public class ExternalPrintReportDto
{
    public string OrderCode { get; set; }
    public List<string> ServiceCodes { get; set; }
}

/// <summary>One row of a visit's report data (one test of one analysis), for the external system.</summary>
public class PrintResultObject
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

/// <summary>One analysis of a visit's report data with its test result type and additional data.</summary>
public class VisitAnalysisTestResultDto
{
    public int AnalysisId { get; set; }
    public int TestResultTypeId { get; set; }
    public List<string> AdditionalData { get; set; }
}
