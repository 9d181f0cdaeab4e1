namespace GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdateInsuranceProviderMappingArgs
{
    public Guid? ExternalInsuranceProviderId { get; set; }
    public string ExternalInsuranceProviderCode { get; set; }
    public int? LisInsuranceCompanyId { get; set; }
}
