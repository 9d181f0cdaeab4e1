namespace GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;

public class CreateDoctorMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalDoctorId { get; set; }
    public string ExternalDoctorCode { get; set; }
    public int LisDoctorId { get; set; }
}
