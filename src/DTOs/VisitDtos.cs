namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>An order (visit) as the external system sends it.</summary>
public class ExternalVisitDto
{
    public string ExternalOrderCode { get; set; }
    public Guid PatientId { get; set; }
    public string PatientCode { get; set; }
    public string PatientName { get; set; }
    public DateTime? PatientDateOfBirth { get; set; }
    public byte? PatientGender { get; set; }
    public string PhoneNumber { get; set; }
    public string Password { get; set; }
    public Guid ReferringDoctorId { get; set; }
    public string ReferringDoctorCode { get; set; }
    public string ReferringFacilityCode { get; set; }
    public Guid BranchId { get; set; }
    public List<ExternalVisitServiceDto> Services { get; set; }
    public string Comments { get; set; }
    public string ClinicalNotes { get; set; }
    public bool IsPaid { get; set; }
}

/// <summary>One service line of an external order.</summary>
public class ExternalVisitServiceDto
{
    public Guid ServiceId { get; set; }
    public string ServiceCode { get; set; }
    public string ServiceName { get; set; }
    public int Count { get; set; }
    public bool IsStat { get; set; }
    public Guid? CoveragePlanId { get; set; }
    public string CoveragePlanName { get; set; }
}

/// <summary>The lab visit created for an external order.</summary>
public class ExternalLisVisitServiceDto
{
    public long LisVisitId { get; set; }
    public string LisVisitHisCode { get; set; }
}

/// <summary>A request to suspend some services of an external order.</summary>
public class SuspendVisitDto
{
    public Guid OrderId { get; set; }
    public string OrderCode { get; set; }
    public List<Guid> ServiceIds { get; set; }
    public List<string> ServiceCodes { get; set; }
}
