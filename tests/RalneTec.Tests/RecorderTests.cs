using RalneTec.CollectionInfra;
using RalneTec.Core;
using RalneTec.Storage;

namespace RalneTec.Tests;

public class RecorderTests
{
    [Fact]
    public void ARestartedRecorderKeepsTheLogInDateOrder()
    {
        string directory = Path.Combine(Path.GetTempPath(), "ralnetec-recorder-" + Guid.NewGuid().ToString("N"));
        var store = new EventLogFile(directory);
        var ten = new DateTimeOffset(2026, 3, 10, 10, 0, 0, TimeSpan.Zero);
        new EventRecorder(() => new AppSettings(), store).Record(new Event(EventKind.Started, date: ten));

        // After a restart the clock reads an hour earlier.
        var recorder = new EventRecorder(() => new AppSettings(), store);
        recorder.Seed(store.Events(null, 1).FirstOrDefault());
        Event? published = null;
        recorder.EventPublisher += @event => published = @event;
        recorder.Record(new Event(EventKind.ScreenLocked, date: ten.AddHours(-1)));

        Assert.Equal(ten, published?.Date);
        var read = store.Events(new DateInterval(ten.AddMinutes(-30), ten.AddHours(1)));
        Assert.Equal([EventKind.Started, EventKind.ScreenLocked], read.Select(@event => @event.Kind));
    }
}
