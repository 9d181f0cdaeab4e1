namespace GARDENOR.LIS.AntiCorruption.Args.InsuranceProviderMapping;

public class CreateInsuranceProviderMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalInsuranceProviderId { get; set; }
    public string ExternalInsuranceProviderCode { get; set; }
    public int LisInsuranceCompanyId { get; set; }
}
