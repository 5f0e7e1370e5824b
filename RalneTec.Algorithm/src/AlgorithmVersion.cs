/*
 * Holds a single compile-time integer, Current, set to 14.
 */
namespace RalneTec.Algorithm;

public static class AlgorithmVersion
{
    public const int Current = 14;
}
