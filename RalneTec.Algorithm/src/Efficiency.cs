/*
 * Pairs a nullable efficiency score with how much that score should count.
 */
namespace RalneTec.Algorithm;

internal readonly record struct Efficiency(double? Score, double Relevance)
{
    public static readonly Efficiency None = new(null, 0);
}
