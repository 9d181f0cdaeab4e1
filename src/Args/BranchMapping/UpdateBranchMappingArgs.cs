namespace GARDENOR.LIS.AntiCorruption.Args.BranchMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdateBranchMappingArgs
{
    public Guid? ExternalBranchId { get; set; }
    public string ExternalBranchCode { get; set; }
    public int? LisBranchId { get; set; }
}
