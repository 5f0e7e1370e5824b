/*
 * Models a problem report's send status as exactly one of four nested record states.
 */
namespace RalneTec.Sync;

public abstract record ProblemReporterState
{
    /// <summary>
    /// The private constructor means only these nested records can derive from this type.
    /// </summary>
    private ProblemReporterState() { }

    public sealed record Idle : ProblemReporterState;
    public sealed record Sending : ProblemReporterState;
    public sealed record Sent : ProblemReporterState;
    public sealed record Failed(string Message) : ProblemReporterState;
}
