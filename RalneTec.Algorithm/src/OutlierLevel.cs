/*
 * Names the two outlier levels that OutlierWeights weighs differently.
 */
namespace RalneTec.Algorithm;

internal enum OutlierLevel
{
    Purpose,
    App
}
