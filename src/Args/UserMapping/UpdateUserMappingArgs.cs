namespace GARDENOR.LIS.AntiCorruption.Args.UserMapping;

/// <summary>
/// A null field leaves the mapping's value as it is.
/// </summary>
public class UpdateUserMappingArgs
{
    public Guid? ExternalUserId { get; set; }
    public string ExternalUserCode { get; set; }
    public int? LisUserId { get; set; }
}
