using RalneTec.Core;
using RalneTec.PageModels;
using RalneTec.Storage;

namespace RalneTec.Tests;

public class DerivationCoordinatorTests
{
    [Fact]
    public void RecordedMinutesDeriveTodayAndOtherDaysOnlyReachTheStore()
    {
        using var rig = new PageModelsRig();
        rig.LoadToday();

        // Yesterday's last minute, handed over after midnight, goes to the store only.
        var lastNight = rig.At(23, 59, day: -1);
        rig.Coordinator.Record(PageModelsData.Typing(Guid.NewGuid(), lastNight));
        rig.Loop.Settle();
        Assert.Empty(rig.Coordinator.TodayBuckets);
        Assert.Single(rig.MinuteStore.Minutes(new DateInterval(lastNight, rig.TodayStart)));

        rig.Session(rig.At(11, 57), "Editor", 3, open: true);
        rig.Loop.Settle();

        Assert.Equal(3, rig.Coordinator.TodayBuckets.Count);
        Assert.Equal("Editor", Assert.Single(rig.Coordinator.TodaySessions).Fields.App);
        Assert.Equal(3, rig.Coordinator.TodayMinutes.Count(minute => minute.Mode == Mode.Typing));
        Assert.NotEqual(Meters.Floor, rig.Coordinator.Meters);

        // A settings change re-derives today once its debounce settles.
        int derivations = rig.Count(nameof(DerivationCoordinator.TodayMinutes));
        rig.Settings.SetIdleMinutes(10);
        rig.Loop.Until(() => rig.Count(nameof(DerivationCoordinator.TodayMinutes)) > derivations);

        // A second coordinator's load reads today back from the stores.
        using var copy = new DerivationCoordinator(rig.EventStore, rig.MinuteStore, new DerivedDayStore(rig.Layout.Directory),
            rig.Settings, new PurposeOverridesFile(rig.Layout.Directory), null!, now: () => rig.Now);
        copy.LoadToday();
        rig.Loop.Until(() => copy.TodayBuckets.Count == 3);
        Assert.Equal(3, copy.TodayMinutes.Count(minute => minute.Mode == Mode.Typing));
    }
}
