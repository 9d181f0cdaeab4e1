namespace GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;

/// <summary>An insurance provider as the external system sends it; it becomes a lab insurance company.</summary>
public class ExternalInsuranceProviderDto
{
    public Guid ExternalInsuranceProviderId { get; set; }
    public string Name { get; set; }
    public int MaxTestPerPatient { get; set; }
    public int MaxTestPerClient { get; set; }
    public decimal MaxAmountPerUser { get; set; }
    public decimal MaxAmountPerClient { get; set; }
    public bool ContractAutoRenewal { get; set; }
    public DateTime? ContractStartTime { get; set; }
    public DateTime? ContractEndTime { get; set; }
    public string ContractPassword { get; set; }
    public decimal VisitMinimumPaidPercentage { get; set; }
    public bool IsActive { get; set; }
}
