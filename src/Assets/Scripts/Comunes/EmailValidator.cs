/*
 * Accepts non-empty strings with one @, no whitespace and an inner dot after the @; null fails.
 */
using System.Text.RegularExpressions;

public static class EmailValidator
{
    public static bool IsValidEmail(string email)
    {
        return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
