/*
 * Turns time zones into identifiers, in IANA form where one can be had, and resolves stored
 * identifiers back into zones. Current keeps a lock-guarded cache keyed on the TimeZoneInfo.Local
 * instance.
 */
namespace RalneTec.Core;

/// <summary>
/// Time zone identifiers in IANA form where the platform can provide one.
/// </summary>
public static class TimeZoneIdentifiers
{
    public const string CurrentMarker = "<current>";

    private static readonly Lock CacheLock = new();
    private static TimeZoneInfo? cachedZone;
    private static string cachedIdentifier = "";

    /// The identifier of the local time zone, recomputed only when the local zone changes.
    public static string Current
    {
        get
        {
            var zone = TimeZoneInfo.Local;
            using (CacheLock.EnterScope())
            {
                // Compared by reference, so the identifier is recomputed only when Local returns a
                // different instance; the first read always computes, since cachedZone starts
                // null.
                if (!ReferenceEquals(zone, cachedZone))
                {
                    cachedIdentifier = Identifier(zone);
                    cachedZone = zone;
                }
                return cachedIdentifier;
            }
        }
    }

    public static string Identifier(TimeZoneInfo timeZone)
    {
        if (timeZone.HasIanaId)
            return timeZone.Id;
        // If no IANA form exists, the platform identifier is returned, so the result is never
        // null.
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZone.Id, out var ianaId) ? ianaId : timeZone.Id;
    }

    public static TimeZoneInfo? Resolve(string? identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            return null;
        if (TimeZoneInfo.TryFindSystemTimeZoneById(identifier, out var zone))
            return zone;
        // An IANA identifier the system cannot find directly is mapped to its Windows form and
        // looked up again; anything still unknown yields null.
        if (TimeZoneInfo.TryConvertIanaIdToWindowsId(identifier, out var windowsId)
            && TimeZoneInfo.TryFindSystemTimeZoneById(windowsId, out zone))
            return zone;
        return null;
    }
}
