using System.Globalization;

namespace RalneTec.Core;

/// <summary>Number formats as printf spells them, the same on every machine whatever its culture.</summary>
public static class PrintfFormat
{
    /// <summary>Like <c>%.Nf</c>: fixed notation with <paramref name="decimals"/> digits after a ".".</summary>
    public static string Fixed(double value, int decimals) =>
        value.ToString("F" + decimals, CultureInfo.InvariantCulture);
}
