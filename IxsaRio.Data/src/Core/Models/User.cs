/*
 * Sign-in account with a role and an active flag; LastLoginAt stays null until a login time is
 * first written.
 */
namespace IxsaRio.Core.Models;

public class User
{
    public int Id { get; set; }
    public string Username { get; set; } = "";
    /// <summary>BCrypt hash.</summary>
    public string PasswordHash { get; set; } = "";
    public string? DisplayName { get; set; }
    public string Role { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public DateTime? LastLoginAt { get; set; }
}
