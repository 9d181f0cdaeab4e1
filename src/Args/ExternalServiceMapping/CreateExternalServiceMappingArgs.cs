namespace GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;

public class CreateExternalServiceMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalServiceId { get; set; }
    public string ExternalServiceCode { get; set; }
    public int LisAnalysisId { get; set; }
    public string LisAnalysisHisCode { get; set; }
}
