namespace GARDENOR.LIS.AntiCorruption.Args.PatientMapping;

public class CreatePatientMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalPatientId { get; set; }
    public string ExternalPatientCode { get; set; }
    public int LisPatientId { get; set; }
    public string LisPatientHisCode { get; set; }
}
