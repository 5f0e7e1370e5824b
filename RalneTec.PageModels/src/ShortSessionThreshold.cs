/*
 * Each value's integer equals the seconds its name gives, and Off is zero.
 */
namespace RalneTec.PageModels;

public enum ShortSessionThreshold
{
    Off = 0,
    FiveSeconds = 5,
    TenSeconds = 10,
    ThirtySeconds = 30,
    OneMinute = 60,
}
