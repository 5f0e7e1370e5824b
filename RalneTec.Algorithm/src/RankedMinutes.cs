/*
 * Pairs a key of any type with a whole number of minutes.
 */
namespace RalneTec.Algorithm;

public readonly record struct RankedMinutes<TKey>(TKey Key, int Minutes);
