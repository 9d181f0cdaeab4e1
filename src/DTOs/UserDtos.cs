namespace GARDENOR.LIS.AntiCorruption.DTOs;

/// <summary>A user to create, as the external system sends it.</summary>
public class ExternalCreateUserDto
{
    public Guid ExternalUserId { get; set; }
    public string ExternalUserCode { get; set; }
    public string Username { get; set; }
    public string FullName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Photo { get; set; }
    public string Password { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>A user to update, as the external system sends it.</summary>
public class ExternalUpdateUserDto
{
    public Guid ExternalUserId { get; set; }
    public string Username { get; set; }
    public string FullName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Photo { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>What a user creation or update gives back to the external system.</summary>
public class UserResultDto
{
    public Guid ExternalUserId { get; set; }
    public string ExternalUserCode { get; set; }
    public int LisUserId { get; set; }
}
