/*
 * Checks email addresses with a regex and Indian mobile numbers by their digits. Non-digits are
 * removed, a 12-digit number starting with 91 loses that prefix, and the number passes if ten
 * digits starting with 6 to 9 remain. For example, "+91 98765 43210" becomes 9876543210 and
 * passes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talromex.Utilities;

public static class ValidationHelper
{
    private static readonly Regex EmailRegex = new(
        @"^[\w\.-]+@[\w\.-]+\.\w{2,}$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly Regex MobileRegex = new(@"^[6-9]\d{9}$", RegexOptions.Compiled);

    public static bool IsValidEmail(string? email)
    {
        return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
    }

    public static bool IsValidIndianMobile(string? mobile)
    {
        var digits = new string((mobile ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length == 12 && digits.StartsWith("91")) digits = digits.Substring(2);
        return digits.Length == 10 && MobileRegex.IsMatch(digits);
    }

    /// <summary>
    /// Any other length comes back as its bare digits, unchecked.
    /// </summary>
    public static string NormalizeMobile(string? mobile)
    {
        var digits = new string((mobile ?? string.Empty).Where(char.IsDigit).ToArray());
        return digits.Length switch
        {
            12 when digits.StartsWith("91") => digits.Substring(2),
            10 => digits,
            _ => digits,
        };
    }
}
