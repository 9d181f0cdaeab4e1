namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>A request to check services against the price plan an order would use.</summary>
public class CheckServicesValidityDto
{
    public Guid BranchId { get; set; }
    public List<ExternalVisitServiceDto> Services { get; set; }
}

/// <summary>The effective price plan and, per service, whether it prices that service.</summary>
public class CheckServicesValidityResultDto
{
    public int EffectivePricePlanId { get; set; }
    public string EffectivePricePlanName { get; set; }
    public Guid? EffectiveCoveragePlanId { get; set; }
    public string EffectiveCoveragePlanName { get; set; }
    public bool UsedDefaultPricePlan { get; set; }
    public bool IsValid { get; set; }
    public List<ServicePricePlanCoverageDto> Services { get; set; }
}

/// <summary>One service of a validity check and whether the effective price plan prices it.</summary>
public class ServicePricePlanCoverageDto
{
    public Guid ServiceId { get; set; }
    public string ServiceName { get; set; }
    public Guid? CoveragePlanId { get; set; }
    public string CoveragePlanName { get; set; }
    public bool IsPriced { get; set; }
}
