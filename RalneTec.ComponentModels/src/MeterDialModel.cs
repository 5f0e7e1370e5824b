/*
 * Holds one dial's display data and derives its texts and fill amounts from the score, measured
 * against the Meters score range. Id falls back to the title when none is given.
 */
using System.Globalization;
using RalneTec.Core;

namespace RalneTec.ComponentModels;

public sealed record MeterDialModel
{
    public MeterDialModel(string title, double score, PaletteColor color, string? systemImage = null, string? id = null)
    {
        Id = id ?? title;
        Title = title;
        Score = score;
        SystemImage = systemImage;
        Color = color;
    }

    public string Id { get; }

    public string Title { get; }

    public double Score { get; }

    public string? SystemImage { get; }

    public PaletteColor Color { get; }

    public static string MaximumText => Meters.MaximumScore.ToString("0", CultureInfo.CurrentCulture);

    public string AccessibilityLabel => $"{Title} {ScoreText(Score)} out of {MaximumText}";

    /// <summary>
    /// Rounds halves to even at one decimal, so 2.25 shows as "2.2".
    /// </summary>
    public static string ScoreText(double score) => Math.Round(score, 1, MidpointRounding.ToEven).ToString("0.0", CultureInfo.CurrentCulture);

    /// <summary>
    /// Maps the score linearly onto 0 to 1 and clamps, so scores outside the range pin to an end.
    /// </summary>
    public static double Fraction(double score) => Math.Min(Math.Max((score - Meters.MinimumScore) / (Meters.MaximumScore - Meters.MinimumScore), 0), 1);

    /// <summary>
    /// Cubing keeps the share small until near the top: a fraction of 0.5 gives 0.125.
    /// </summary>
    public static double LabelColorShare(double score) => Math.Pow(Fraction(score), 3d);
}
