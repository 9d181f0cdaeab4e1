namespace GARDENOR.LIS.AntiCorruption.Args.PatientMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdatePatientMappingArgs
{
    public Guid? ExternalPatientId { get; set; }
    public string ExternalPatientCode { get; set; }
    public int? LisPatientId { get; set; }
    public string LisPatientHisCode { get; set; }
}
