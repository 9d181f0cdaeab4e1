namespace GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;

public class CreateCoveragePlanMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalCoveragePlanId { get; set; }
    public string ExternalCoveragePlanCode { get; set; }
    public int LisPricePlanId { get; set; }
}
