namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>A patient as the external system sends it, for create and update.</summary>
public class ExternalPatientDto
{
    public Guid ExternalPatientId { get; set; }
    public string ExternalPatientCode { get; set; }
    public string GivenName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public DateTime DateOfBirth { get; set; }
    public byte Gender { get; set; }
    public byte? TitleId { get; set; }
    public string IdentityNumber { get; set; }
    public string PhoneNumber { get; set; }
    public string Email { get; set; }
    public string Photo { get; set; }
}

/// <summary>What a patient creation gives back to the external system.</summary>
public class CreatePatientResultDto
{
    public bool Success { get; set; }
    public int LisPatientId { get; set; }
    public string LisPatientHISCode { get; set; }
}

/// <summary>What a patient update gives back to the external system.</summary>
public class UpdatePatientResultDto
{
    public int PatientId { get; set; }
}
