using RalneTec.ComponentModels;
using RalneTec.Core;
using RalneTec.PageModels;

namespace RalneTec.Tests;

public class PageModelsHistoryTests
{
    /// Seventy typing minutes yesterday at nine and today at ten.
    private static PageModelsRig TwoDays()
    {
        var rig = new PageModelsRig();
        rig.LoadToday();
        rig.Session(rig.At(9, 0, day: -1), "Editor", 70);
        rig.Session(rig.At(10, 0), "Editor", 70, open: true);
        rig.Loop.Settle();
        return rig;
    }

    private static int BarsWithValues(TrendChartState state) =>
        Assert.IsType<TrendChartContent.Bars>(state.Content).Buckets.Count(bucket => bucket.Values.Count > 0);

    [Fact]
    public void TrendsChartsPeriodsHistoryStreaksAndBests()
    {
        using var rig = TwoDays();
        var model = new TrendsPageModel(rig.Coordinator, now: () => rig.Now);
        model.PageDidAppear();
        rig.Loop.Until(() => !model.IsLoadingHistory && model.StreakTiles.Count == 3);
        rig.Loop.Settle();

        Assert.Equal(BestsAndStreaksTiles.DayCountText(2), model.StreakTiles[0].Value);
        Assert.Contains(model.PersonalBestTiles, tile => tile.Value != StatsTiles.MissingValue);
        // Only a best inside the current week is new this week, not one earlier in the month.
        var wednesday = new DateTimeOffset(2026, 12, 23, 12, 0, 0, TimeSpan.Zero);
        var bests = BestsAndStreaksTiles.PersonalBestTiles([new("recent", "Recent", "1h", wednesday.AddDays(-1)),
            new("earlier", "Earlier", "1h", wednesday.AddDays(-14))], wednesday, new Calendar(TimeZoneInfo.Utc));
        Assert.Equal([BestsAndStreaksTiles.NewThisWeekHighlight, null], bests.Select(tile => tile.Highlight));
        Assert.Equal([TrendChart.Mode, TrendChart.Purpose, TrendChart.Signals], model.Charts.Keys.Order());
        Assert.Equal(4, Assert.IsType<TrendChartContent.Lines>(model.State(TrendChart.Signals).Content).Series.Count);
        Assert.True(BarsWithValues(model.State(TrendChart.Purpose)) > 0);

        model.SetRange(TrendRange.Day, TrendChart.Mode);
        var today = model.State(TrendChart.Mode);
        Assert.Equal(("Today", false, 12), (today.PeriodLabel, today.CanGoForward, ((TrendChartContent.Bars)today.Content).Buckets.Count));
        Assert.Equal(2, BarsWithValues(today));

        model.GoBack(TrendChart.Mode);
        rig.Loop.Until(() => !model.State(TrendChart.Mode).IsLoading);
        var yesterday = model.State(TrendChart.Mode);
        Assert.Equal(("Yesterday", true, -1), (yesterday.PeriodLabel, yesterday.CanGoForward, yesterday.PeriodOffset));
        Assert.Equal(2, BarsWithValues(yesterday));

        model.GoForward(TrendChart.Mode);
        model.GoForward(TrendChart.Mode);
        Assert.Equal(0, model.State(TrendChart.Mode).PeriodOffset);

        // The Hour range draws one bar per minute: the last hour holds the ten minutes after 11:00.
        model.SetRange(TrendRange.Hour, TrendChart.Mode);
        model.GoBack(TrendChart.Mode);
        Assert.Equal(10, BarsWithValues(model.State(TrendChart.Mode)));

        model.SetRange(TrendRange.Year, TrendChart.Purpose);
        Assert.Equal("This year", model.State(TrendChart.Purpose).PeriodLabel);
    }

    [Fact]
    public void StatsSectionsForARangeAndItsPeriods()
    {
        using var rig = TwoDays();
        var model = new StatsPageModel(rig.Coordinator, now: () => rig.Now);
        model.PageDidAppear();
        rig.Loop.Until(() => !model.IsLoading);
        Assert.Equal(7, model.Sections.Time.Count);

        model.SetRange(TrendRange.Day);
        Assert.Equal(("Today", false, 5), (model.PeriodLabel, model.CanGoForward, model.Sections.Time.Count));
        Assert.Equal("1h 10m", model.Sections.Time.Single(tile => tile.Id == "present").Value);
        Assert.Equal("Editor", Assert.Single(model.Sections.Apps).Label);
        Assert.NotEmpty(model.Sections.Modes);

        model.GoBack();
        rig.Loop.Until(() => !model.IsLoading);
        Assert.Equal(("Yesterday", true), (model.PeriodLabel, model.CanGoForward));
        Assert.Equal("1h 10m", model.Sections.Time.Single(tile => tile.Id == "present").Value);

        model.GoForward();
        Assert.Equal("Today", model.PeriodLabel);

        // With no data the tiles read zero or the missing value and the bar lists stay empty.
        using var empty = new PageModelsRig();
        var none = new StatsPageModel(empty.Coordinator, now: () => empty.Now);
        none.PageDidAppear();
        empty.Loop.Until(() => !none.IsLoading);
        Assert.Equal("0m", none.Sections.Time.Single(tile => tile.Id == "present").Value);
        Assert.Equal(StatsTiles.MissingValue, none.Sections.Time.Single(tile => tile.Id == "workday").Value);
        Assert.Empty(none.Sections.Modes);
        Assert.Empty(none.Sections.Apps);
    }
}
