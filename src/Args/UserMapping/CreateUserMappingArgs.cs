namespace GARDENOR.LIS.AntiCorruption.Args.UserMapping;

public class CreateUserMappingArgs
{
    public Guid Id { get; set; }
    public Guid ExternalUserId { get; set; }
    public string ExternalUserCode { get; set; }
    public int LisUserId { get; set; }
}
