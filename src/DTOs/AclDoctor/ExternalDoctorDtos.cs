namespace GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;

/// <summary>A doctor to create, as the external system sends it.</summary>
public class CreateExternalDoctorDto
{
    public string DoctorName { get; set; }
    public string Specialty { get; set; }
    public string PhoneNumber { get; set; }
    public string password { get; set; }
    public string Note { get; set; }
}

/// <summary>A doctor to update, as the external system sends it.</summary>
public class UpdateExternalDoctorDto
{
    public string DoctorName { get; set; }
    public string Specialty { get; set; }
    public string PhoneNumber { get; set; }
    public string password { get; set; }
    public string Note { get; set; }
}
