/*
 * Names three activity bands, declared from lowest to highest.
 */
namespace RalneTec.Algorithm;

public enum ActivityLevel
{
    Low,
    Medium,
    High
}
