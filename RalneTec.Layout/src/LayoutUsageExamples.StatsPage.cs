using System.Windows;

using RalneTec.Components;

using RalneTec.ComponentModels;

namespace RalneTec.Layout;

internal sealed partial class LayoutUsageExamples
{
    private static UIElement StatsPage() => new StatsPageLayout(new RangePicker(Core.TrendRange.Day, null),
        new PeriodNavigator("Today", false, () => { }, () => { }),
        [
            new PageSection("Time", new StatTileGrid([new StatTileModel("a", "a", "1h", "b", null)])),
            new PageSection("Daily rhythm", new RhythmChart()),
            new PageSection("Top apps", new ShareBarList([], "a"))
        ]);
}
