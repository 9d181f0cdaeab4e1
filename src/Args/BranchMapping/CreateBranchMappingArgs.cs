namespace GARDENOR.LIS.AntiCorruption.Args.BranchMapping;

public class CreateBranchMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalBranchId { get; set; }
    public string ExternalBranchCode { get; set; }
    public int LisBranchId { get; set; }
}
