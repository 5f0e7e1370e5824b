/*
 * Holds the built-in tables that map app display names and website host names to purpose entries.
 * Each table is a list of pairs in which several names share one entry. Some entries are built
 * once as named fields and reused in both tables: Music serves music apps and music sites alike.
 * Mixed entries give a weight for each purpose, and the shown weights in each entry add up to 100.
 */
using RalneTec.Core;

namespace RalneTec.Algorithm;

/// <summary>
/// Built-in curations: apps by name, websites by host name.
/// </summary>
internal static class ShippedPurposeGroups
{
    public static readonly PurposeEntry Music = PurposeEntry.Only(Purpose.Entertainment, true);
    /// <summary>
    /// Coding tools weigh 80 toward building, with 10 each left for writing and utility.
    /// </summary>
    public static readonly PurposeEntry DeveloperTool = new PurposeEntry(new Dictionary<Purpose, int>
    {
        [Purpose.Build] = 80,
        [Purpose.Write] = 10,
        [Purpose.Utility] = 10
    });
    /// <summary>
    /// Keep-awake tools get isKeepAwake set, as they run whether or not anyone is working.
    /// </summary>
    public static readonly PurposeEntry KeepAwake = new PurposeEntry(new Dictionary<Purpose, int>
    {
        [Purpose.Utility] = 100
    }, isKeepAwake: true);
    /// <summary>
    /// A video host is split 70 to entertainment and 30 to learning instead of getting a single
    /// purpose.
    /// </summary>
    public static readonly PurposeEntry VideoSite = new PurposeEntry(new Dictionary<Purpose, int>
    {
        [Purpose.Entertainment] = 70,
        [Purpose.Learn] = 30
    });
    /// <summary>
    /// Code hosts are split 60 to building and 40 to reviewing.
    /// </summary>
    public static readonly PurposeEntry CodeHost = new PurposeEntry(new Dictionary<Purpose, int>
    {
        [Purpose.Build] = 60,
        [Purpose.Review] = 40
    });

    /// <summary>
    /// Browsers and launchers map to PurposeEntry.Any instead of a fixed purpose. Several apps are
    /// listed under more than one spelling, such as PowerPoint and Microsoft PowerPoint, so each
    /// spelling has its own string.
    /// </summary>
    public static readonly IReadOnlyList<(IReadOnlyList<string> Names, PurposeEntry Entry)> Apps =
    [
        (["Spotify", "Music", "Podcasts", "TIDAL"], Music),
        (["Google Chrome", "Safari", "Firefox", "Arc", "Brave Browser", "Microsoft Edge"], PurposeEntry.Any),
        (["Terminal", "iTerm2", "Ghostty", "Warp", "Xcode", "Visual Studio Code", "Code", "Cursor", "Zed", "Sublime Text"], DeveloperTool),
        (["Figma", "Sketch", "Keynote", "Microsoft PowerPoint", "PowerPoint"], PurposeEntry.Only(Purpose.Design)),
        (["Slack", "Messages", "Mail", "Discord", "WhatsApp"], PurposeEntry.Only(Purpose.Communicate)),
        (["zoom.us", "Google Meet", "FaceTime", "Microsoft Teams"], PurposeEntry.Only(Purpose.Meet)),
        (["Notion", "Linear", "Jira", "Calendar", "Things", "Reminders", "Todoist"], PurposeEntry.Only(Purpose.Plan)),
        (["Raycast", "Alfred", "Spotlight"], PurposeEntry.Any),
        (["Finder", "System Settings", "Preview", "Activity Monitor"], PurposeEntry.Only(Purpose.Utility)),
        (["RalneTec", "QuickBooks"], PurposeEntry.Only(Purpose.Utility)),
        (["Pages", "Microsoft Word"], PurposeEntry.Only(Purpose.Write)),
        (["Numbers", "Microsoft Excel", "Excel"], PurposeEntry.Only(Purpose.Analyze)),
        (["caffeinate", "Amphetamine", "KeepingYouAwake", "Lungo", "Jiggler"], KeepAwake),
        (["Factorio", "Steam"], PurposeEntry.Only(Purpose.Entertainment))
    ];

    /// <summary>
    /// Subdomains are separate keys and can get different entries, such as music.youtube.com beside
    /// youtube.com. The name zoom.us appears here as a host and again in the app table as an app
    /// name.
    /// </summary>
    public static readonly IReadOnlyList<(IReadOnlyList<string> Hosts, PurposeEntry Entry)> Hosts =
    [
        (["youtube.com"], VideoSite),
        (["open.spotify.com", "music.youtube.com", "soundcloud.com"], Music),
        (["github.com", "gitlab.com"], CodeHost),
        (["docs.google.com"], PurposeEntry.Only(Purpose.Write)),
        (["sheets.google.com"], PurposeEntry.Only(Purpose.Analyze)),
        (["slides.google.com"], PurposeEntry.Only(Purpose.Design)),
        (["mail.google.com"], PurposeEntry.Only(Purpose.Communicate)),
        (["calendar.google.com"], PurposeEntry.Only(Purpose.Plan)),
        (["meet.google.com", "zoom.us"], PurposeEntry.Only(Purpose.Meet)),
        (["notion.so", "linear.app", "atlassian.net"], PurposeEntry.Only(Purpose.Plan)),
        (["figma.com"], PurposeEntry.Only(Purpose.Design)),
        (["stackoverflow.com", "developer.apple.com", "wikipedia.org", "developer.mozilla.org"], PurposeEntry.Only(Purpose.Research)),
        (["coursera.org", "udemy.com", "khanacademy.org", "edx.org"], PurposeEntry.Only(Purpose.Learn)),
        (["twitter.com", "x.com", "reddit.com", "news.ycombinator.com", "facebook.com", "instagram.com"], PurposeEntry.Only(Purpose.Browse)),
        (["netflix.com"], PurposeEntry.Only(Purpose.Entertainment)),
        (["slack.com"], PurposeEntry.Only(Purpose.Communicate)),
        (["app.trackralnetec.com"], PurposeEntry.Only(Purpose.Utility))
    ];
}
