namespace GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdateExternalServiceMappingArgs
{
    public Guid? ExternalServiceId { get; set; }
    public string ExternalServiceCode { get; set; }
    public int? LisAnalysisId { get; set; }
    public string LisAnalysisHisCode { get; set; }
}
