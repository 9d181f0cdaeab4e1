namespace GARDENOR.LIS.AntiCorruption.Localization;

/// <summary>
/// The module's localization resource: IStringLocalizer&lt;AntiCorruptionResource&gt; reads the
/// texts of AntiCorruptionResource.resx beside this file. Each constant is a key of that file,
/// named after it with the first colon written as an underscore.
/// </summary>
public class AntiCorruptionResource
{
    public const string Analysis_AnalysisNotFoundById = "Analysis:AnalysisNotFoundById";
    public const string Branch_ExternalBranchIdNull = "Branch:ExternalBranchIdNull";
    public const string Common_ValidationError = "Common:ValidationError";
    public const string Doctor_DoctorNotFoundInGlab = "Doctor:DoctorNotFoundInGlab";
    public const string Order_OrderNotFoundByCode = "Order:OrderNotFoundByCode";
    public const string Patient_PatientNotFoundInGlab = "Patient:PatientNotFoundInGlab";
    public const string PricePlan_DefaultPricePlanIdInvalid = "PricePlan:DefaultPricePlanIdInvalid";
    public const string PricePlan_DefaultPricePlanNotFound = "PricePlan:DefaultPricePlanNotFound";
    public const string PricePlan_ServicesNotInEffectivePricePlan = "PricePlan:ServicesNotInEffectivePricePlan";
    public const string Report_NoReportDataFound = "Report:NoReportDataFound";
    public const string Service_NoServiceCodesProvided = "Service:NoServiceCodesProvided";
    public const string Service_NoServiceIdsProvided = "Service:NoServiceIdsProvided";
    public const string Service_ServicesNotFoundByCodes = "Service:ServicesNotFoundByCodes";
    public const string Visit_TimeLogIsNull = "Visit:TimeLogIsNull";
    public const string Visit_VisitCancellationFailed = "Visit:VisitCancellationFailed";
    public const string Visit_VisitHasNoMoney = "Visit:VisitHasNoMoney";
    public const string Visit_VisitNotFoundById = "Visit:VisitNotFoundById";
}
