/*
 * Each constructor builds the Id as a kind prefix plus the raw value, so Mode, Purpose and Meter
 * values never clash, and takes the label and color from Palette.
 */
using RalneTec.Core;

namespace RalneTec.ComponentModels;

public sealed record ChartSeriesKey(string Id, string Label, PaletteColor Color)
{
    public ChartSeriesKey(Mode mode) : this($"mode.{mode.RawValue()}", Palette.Label(mode), Palette.Color(mode)) { }
    public ChartSeriesKey(Purpose purpose) : this($"purpose.{purpose.RawValue()}", Palette.Label(purpose), Palette.Color(purpose)) { }
    public ChartSeriesKey(Meter meter) : this($"meter.{meter.RawValue()}", Palette.Label(meter), Palette.Color(meter)) { }
}
