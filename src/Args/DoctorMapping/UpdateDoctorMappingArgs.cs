namespace GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdateDoctorMappingArgs
{
    public Guid? ExternalDoctorId { get; set; }
    public string ExternalDoctorCode { get; set; }
    public int? LisDoctorId { get; set; }
}
