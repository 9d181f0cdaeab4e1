namespace GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;

/// <summary>A coverage plan as the external system sends it; it becomes a lab price plan.</summary>
public class ExternalCoveragePlanDto
{
    public Guid ExternalCoveragePlanId { get; set; }
    public string Name { get; set; }
    public decimal CoveragePercentage { get; set; }
    public decimal DefaultDiscountPercentage { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; }
    public bool NotificationSkipped { get; set; }
    public bool LockSyncWithParent { get; set; }
}
