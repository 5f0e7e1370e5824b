/*
 * Hosts an AppShell filled with sample pages built from fixed placeholder data and no-op
 * callbacks. The shell starts on the Activity page. Each SelectionChanged builds a fresh page for
 * the chosen item and assigns it as the shell content, so nothing on a page survives switching
 * away. The two small decorators show the explainer and dialog layouts on their own.
 */
using System.Windows;


using System.Windows.Controls;

using RalneTec.Components;

using RalneTec.ComponentModels;

namespace RalneTec.Layout;

internal sealed partial class LayoutUsageExamples : Decorator
{
    private readonly AppShell shell;

    public LayoutUsageExamples()
    {
        // The shell starts with Activity selected and the matching page, so the first content
        // agrees with the selection before any event fires.
        shell = new AppShell(NavigationItem.Activity,
            new StatusLight(StatusLightState.Neutral, "Not connected"), new Banner("a", "b", () => { }, "c", () => { }, () => { }),
            ActivityPage());
        // The handler is attached after the shell is built, so only later selection changes swap
        // the content.
        shell.SelectionChanged += OnSelectionChanged;
        Child = shell;
    }

    /// <summary>
    /// Exercises FilterBar with a search field, two filter controls and a summary, placed between a
    /// meter row and a table holding one row.
    /// </summary>
    private static UIElement ActivityPage() => new ActivityPageLayout(
        new MeterDialRow([new("Locked in", 4.2, Palette.Color(Core.Meter.LockedIn), null, null)]),
        new FilterBar(new SearchField(string.Empty, "Search"), [
            new FilterToggle("Apps", true),
            new MenuPicker<string>("Hide under", ["10 s"], "10 s", value => value)],
            new FilterSummary("Hiding 3 rows", () => { })),
        new DataTable([new TableRow("a", System.DateTimeOffset.UtcNow,
            "a", TableRowType.App, null, null, null, null, null, null)], null));

    /// <summary>
    /// The Trends page takes a list of chart sections, a list of stat grids and a recommendation
    /// list; the second grid passes an empty tile list.
    /// </summary>
    private static UIElement TrendsPage() => new TrendsPageLayout(
        [
            new ChartSection("Mode", new RangePicker(Core.TrendRange.Day, null), new PeriodNavigator("Today", false, () => { }, () => { }),
            new StackedBarChart { Range = Core.TrendRange.Day })
        ],
        [
            new StatTileGrid("Streaks", null, [new StatTileModel("a", "a", "1 day", "b", null)]),
            new StatTileGrid("Personal bests", "c", [])
        ],
        new RecommendationList([]));

    private static UIElement SettingsPage() => new SettingsPageLayout([
        new SettingsSection("Your data", null, "a", [new SettingToggleRow("a", true, null, false)])]);

    private static UIElement AccountPage() => new AccountPageLayout(new ConnectionStatusView(false, null),
        [new PrimaryButton("Sign in", () => { })], [TextStyles.Text("a", TextStyle.Caption)]);

    private void OnSelectionChanged(object? sender, NavigationItem selection)
    {
        // The discard arm returns the account page for Account and for any value not named above.
        shell.Content = selection switch
        {
            NavigationItem.Activity => ActivityPage(),
            NavigationItem.Trends => TrendsPage(),
            NavigationItem.Stats => StatsPage(),
            NavigationItem.Settings => SettingsPage(),
            _ => AccountPage()
        };
    }
}

/// <summary>Renders a dialog explanation page as a display example only.</summary>
internal sealed class ExplainerLayoutUsageExample : Decorator
{
    public ExplainerLayoutUsageExample() => Child = new ExplainerLayout("a",
        [TextStyles.Text("b", TextStyle.Caption)], new SecondaryButton("Skip", () => { }),
        new PrimaryButton("Continue", () => { }));
}

/// <summary>Renders a dialog display example with cancel and confirm actions.</summary>
internal sealed class DialogLayoutUsageExample : Decorator
{
    public DialogLayoutUsageExample() => Child = new DialogLayout("a",
        [TextStyles.Text("b", TextStyle.Caption)],
        [new SecondaryButton("Cancel", () => { }), new PrimaryButton("Send", () => { })]);
}
