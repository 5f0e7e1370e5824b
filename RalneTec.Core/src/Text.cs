namespace RalneTec.Core;

/// <summary>
/// Helpers for treating empty text as absent.
/// </summary>
public static class Text
{
    /// The value, or null when it is null or empty.
    public static string? NonEmpty(string? value) => string.IsNullOrEmpty(value) ? null : value;
}
