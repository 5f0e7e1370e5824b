/*
 * Stores two app names in ordinal order, so pairs built from either argument order compare equal
 * and give the same label.
 */
namespace RalneTec.Algorithm;

internal readonly record struct AppPair
{
    public AppPair(string left, string right)
    {
        var ordered = string.CompareOrdinal(left, right) <= 0;
        this.First = ordered ? left : right;
        this.Second = ordered ? right : left;
    }

    public string First { get; }

    public string Second { get; }

    public string Label =>
        $"{this.First} and {this.Second}";
}
