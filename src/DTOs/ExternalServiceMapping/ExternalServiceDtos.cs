namespace GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;

/// <summary>A service to add, as the external system sends it; it becomes a lab analysis.</summary>
public class AddExternalServiceDto
{
    public string ServiceName { get; set; }
    public string ServiceHisCode { get; set; }
    /// <summary>The number of the lab's AnalysisTypeEnum member.</summary>
    public int AnalysisType { get; set; }
    public bool IsActive { get; set; }
    public bool IsProfile { get; set; }
    public bool IsPrintable { get; set; }
    public string ChildAnalysisNames { get; set; }
}

/// <summary>A service to update, as the external system sends it.</summary>
public class UpdateExternalServiceDto
{
    public string ServiceName { get; set; }
    public string ServiceHisCode { get; set; }
    /// <summary>The number of the lab's AnalysisTypeEnum member.</summary>
    public int AnalysisType { get; set; }
    public bool IsActive { get; set; }
    public bool IsProfile { get; set; }
    public bool IsPrintable { get; set; }
    public string ChildAnalysisNames { get; set; }
}
