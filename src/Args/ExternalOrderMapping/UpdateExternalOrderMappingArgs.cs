namespace GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdateExternalOrderMappingArgs
{
    public Guid? ExternalOrderId { get; set; }
    public string ExternalOrderCode { get; set; }
    public long? LisVisitId { get; set; }
    public string LisVisitHisCode { get; set; }
}
