/*
 * Plain data holder for one user record: login name, password hash and salt as strings, an active
 * flag, a forced password change flag, and creation and last login times.
 */
using System;

namespace Talromex.Models;

/// <summary>A row of tbl_users.</summary>
public sealed class UserAccount
{
    public int UserId { get; set; }
    public string Username { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public string PasswordSalt { get; set; } = string.Empty;
    public string? FullName { get; set; }
    public bool MustChangePassword { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? LastLoginDate { get; set; }
}
