/*
 * Collects the tuning values for activity, efficiency, meter, streak and recommendation
 * calculations as constants and read-only lookup tables. Rates are per-minute reference values,
 * and thresholds are counted in seconds, minutes or hours as their names state. The efficiency
 * tables give each input feature a signed weight, and EfficiencyWeights maps every Purpose to one
 * of them. Static initializers run in text order, so the three weight tables must stay declared
 * above EfficiencyWeights, or it would store nulls.
 */
namespace RalneTec.Algorithm;

using RalneTec.Core;

// Input/context measurements are normalized by time so different sessions are comparable.
// Reference values form the "typical busy" row: higher activity should not require impossible input rates.
public static class Weights
{
    public const int TalkingMicrophoneThresholdSeconds = 15;
    public const int LowInputThresholdSeconds = 5;
    public const int WatchingMediaThresholdSeconds = 30;

    /// <summary>
    /// Clicking counts at 0.7 of the other modes, so 10 s of clicking weighs as 7 s while 10 s of
    /// typing stays 10 s. A Mode with no entry here makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static readonly IReadOnlyDictionary<Mode, double> ActivitySecondsWeights = new Dictionary<Mode, double>
    {
        [Mode.Clicking] = 0.7,
        [Mode.Typing] = 1.0,
        [Mode.Watching] = 1.0,
        [Mode.Talking] = 1.0
    };

    /// <summary>
    /// Per-minute reference rates. For example, 100 key presses in a minute is half of the 200
    /// reference.
    /// </summary>
    public const double ReferenceKeyPressesPerMinute = 200;
    public const double ReferenceClicksPerMinute = 40;
    public const double ReferenceDragsPerMinute = 80;
    public const double ReferenceScrollTicksPerMinute = 1000;
    public const double ReferenceFocusSwitchesPerMinute = 10;
    public const double ReferenceMouseDistancePerMinute = 6000;
    public const double ReferencePasteboardChangesPerMinute = 10;

    /// <summary>
    /// Medium sits below high, so the two cutoffs split a share into three bands; a share of 0.30
    /// falls between them.
    /// </summary>
    public const double MediumActivityShare = 0.15;
    public const double HighActivityShare = 0.50;

    /// <summary>
    /// Weights are signed: mouse movement and clicks are negative here, and the five sum to 0.5
    /// (1.0 - 0.5).
    /// </summary>
    internal static readonly IReadOnlyDictionary<EfficiencyFeature, double> ShortcutEfficiencyWeights = new Dictionary<EfficiencyFeature, double>
    {
        [EfficiencyFeature.ModifierShare] = 0.4,
        [EfficiencyFeature.KeyRate] = 0.4,
        [EfficiencyFeature.PasteboardRate] = 0.2,
        [EfficiencyFeature.MouseMovement] = -0.3,
        [EfficiencyFeature.ClickRate] = -0.2
    };

    /// <summary>
    /// Differs from the shortcut table only by moving 0.2 from ModifierShare to KeyRate, so the sum
    /// stays 0.5.
    /// </summary>
    internal static readonly IReadOnlyDictionary<EfficiencyFeature, double> ProseEfficiencyWeights = new Dictionary<EfficiencyFeature, double>
    {
        [EfficiencyFeature.ModifierShare] = 0.2,
        [EfficiencyFeature.KeyRate] = 0.6,
        [EfficiencyFeature.PasteboardRate] = 0.2,
        [EfficiencyFeature.MouseMovement] = -0.3,
        [EfficiencyFeature.ClickRate] = -0.2
    };

    /// <summary>
    /// Has no MouseMovement key and makes ClickRate positive (+0.3), so its four weights sum to
    /// 1.0. Code that reads MouseMovement from every table must handle the missing key.
    /// </summary>
    internal static readonly IReadOnlyDictionary<EfficiencyFeature, double> PointerEfficiencyWeights = new Dictionary<EfficiencyFeature, double>
    {
        [EfficiencyFeature.ModifierShare] = 0.4,
        [EfficiencyFeature.KeyRate] = 0.1,
        [EfficiencyFeature.PasteboardRate] = 0.2,
        [EfficiencyFeature.ClickRate] = 0.3
    };

    // Tuning knobs consumed by SignalCalculator and MeterCalculator.
    public const double WorkEfficiencyRelevance = 1;
    /// <summary>
    /// Half of WorkEfficiencyRelevance: 0.5 against 1.
    /// </summary>
    public const double OtherEfficiencyRelevance = 0.5;

    public const int ThemeWindowMinutes = 20;
    public const int DistractionWindowMinutes = 10;
    /// <summary>
    /// As a repeated multiplier, 0.8 gives 0.8, 0.64 and 0.512 after one, two and three steps.
    /// </summary>
    public const double DistractionDecayFactor = 0.8;
    public const double ReferenceThemeShare = 0.20;
    public const double ReferenceOutlierSum = 2;

    public const double LockedInKeyFloor = 0.30;
    public const double ReferenceLockedInKeyPresses = 120;
    public const double ReferenceProductiveIntensity = 0.23;
    public const double EfficiencyWeightInProductivity = 0.15;

    public const int DeepInThoughtWindowMinutes = 10;
    public const double ReferenceDeepInputSeconds = 30;
    public const double ReferenceDeepIntensity = 0.3;
    public const double DeepIdleDecayFactor = 0.8;

    /// <summary>
    /// ChaosMinimumPresentMinutes (10) is half of ChaosWindowMinutes (20). If it were above the
    /// window length, it could never be met.
    /// </summary>
    public const int ChaosWindowMinutes = 20;
    public const int ChaosMinimumPresentMinutes = 10;
    public const double ReferencePurposeSwitches = 3;
    public const double ReferenceExtraApps = 1;
    /// <summary>
    /// These two weights sum to 1.0 (0.6 + 0.4), so blending two inputs that each lie in 0..1 keeps
    /// the result in 0..1.
    /// </summary>
    public const double PurposeSwitchWeightInChaos = 0.6;
    public const double AppSpreadWeightInChaos = 0.4;

    public const int MeterSmoothingWindowMinutes = 5;
    public const double MeterSmoothingDecay = 0.25;

    /// <summary>
    /// An app-level outlier counts 0.3 of a purpose-level one. Two app outliers add 0.6, still
    /// under one purpose outlier at 1.0, against a ReferenceOutlierSum of 2.
    /// </summary>
    internal static readonly IReadOnlyDictionary<OutlierLevel, double> OutlierWeights = new Dictionary<OutlierLevel, double>
    {
        [OutlierLevel.Purpose] = 1.0,
        [OutlierLevel.App] = 0.3
    };

    // Purpose/context tuning.
    public static readonly IReadOnlySet<Purpose> WorkPurposes = new HashSet<Purpose>
    {
        Purpose.Build,
        Purpose.Write,
        Purpose.Design,
        Purpose.Learn,
        Purpose.Meet,
        Purpose.Communicate,
        Purpose.Plan,
        Purpose.Research,
        Purpose.Review,
        Purpose.Analyze,
        Purpose.Admin
    };

    /// <summary>
    /// None of these three is in WorkPurposes, so the two sets are disjoint, and a Purpose in
    /// neither set is neither work nor break.
    /// </summary>
    public static readonly IReadOnlySet<Purpose> BreakPurposes = new HashSet<Purpose>
    {
        Purpose.Browse,
        Purpose.Utility,
        Purpose.Entertainment
    };

    public static readonly IReadOnlySet<ContextMetric> EfficiencyMetrics = new HashSet<ContextMetric>
    {
        ContextMetric.KeyPresses,
        ContextMetric.ModifierPresses,
        ContextMetric.Clicks,
        ContextMetric.PasteboardChanges,
        ContextMetric.MouseDistance
    };

    /// <summary>
    /// Every Purpose gets a weight table; anything other than Design and Write falls back
    /// to the shortcut weights.
    /// </summary>
    internal static readonly IReadOnlyDictionary<Purpose, IReadOnlyDictionary<EfficiencyFeature, double>> EfficiencyWeights =
        Enum.GetValues<Purpose>()
            .ToDictionary(
                purpose => purpose,
                purpose => purpose switch
                {
                    Purpose.Design => PointerEfficiencyWeights,
                    Purpose.Write => ProseEfficiencyWeights,
                    _ => ShortcutEfficiencyWeights
                });

    public const int StatsTopAppCount = 5;

    // Streak/improvement tuning.
    public const int StreakWindowMinutes = 10;
    /// <summary>
    /// Start (0.5) is above end (0.3). If these are used as start-at and end-below cutoffs, a value
    /// of 0.4 neither starts nor ends a streak.
    /// </summary>
    public const double StreakStartThreshold = 0.5;
    public const double StreakEndThreshold = 0.3;
    public const int ActiveDayMinimumActiveMinutes = 60;
    public const int RecommendationMinimumActiveDays = 5;
    public const int PeakProductivityHourCount = 2;
    public const int MeetingMinutesInPeakHoursThreshold = 30;
    public const double ChaosRecommendationThreshold = 0.5;
    public const int AdminRunsRecommendationThreshold = 4;
    /// <summary>
    /// This one is a double in hours (3 = 180 minutes), while the other minute and day thresholds
    /// are ints.
    /// </summary>
    public const double ContinuousWorkHoursRecommendationThreshold = 3;
    public const int NamedContextSwitchPairs = 2;
}
