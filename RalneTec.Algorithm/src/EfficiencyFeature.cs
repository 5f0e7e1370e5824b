/*
 * Names the five input features that key the efficiency weight tables in Weights.
 */
namespace RalneTec.Algorithm;

internal enum EfficiencyFeature
{
    ModifierShare,
    KeyRate,
    MouseMovement,
    ClickRate,
    PasteboardRate
}
