namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>A branch as the external system sends it.</summary>
public class ExternalBranchDto
{
    public Guid ExternalBranchId { get; set; }
    public string Name { get; set; }
    public string WorkingDaysText { get; set; }
}
