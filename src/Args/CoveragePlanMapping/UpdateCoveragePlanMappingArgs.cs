namespace GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdateCoveragePlanMappingArgs
{
    public Guid? ExternalCoveragePlanId { get; set; }
    public string ExternalCoveragePlanCode { get; set; }
    public int? LisPricePlanId { get; set; }
}
