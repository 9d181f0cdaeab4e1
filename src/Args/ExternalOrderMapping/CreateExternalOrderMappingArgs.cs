namespace GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;

public class CreateExternalOrderMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalOrderId { get; set; }
    public string ExternalOrderCode { get; set; }
    public long LisVisitId { get; set; }
    public string LisVisitHisCode { get; set; }
}
