using System.IO.Compression;

namespace RalneTec.AppUpdateControl;

/// <summary>
/// Installs a downloaded version side by side with the running one and hands its program to the
/// relaunch action; the next launch removes the version it replaced.
/// </summary>
public sealed class UpdateInstallation
{
    /// <summary>Written into the new version's folder; names the folder it replaced.</summary>
    private const string PreviousVersionFileName = "previous-version.txt";

    private readonly Action<string> relaunch;

    /// <param name="relaunch">Quits the app and starts the program at the given path in its place.</param>
    public UpdateInstallation(Action<string> relaunch)
    {
        this.relaunch = relaunch;
    }

    /// <summary>
    /// Unpacks the package (a zip of the app's folder) into a folder beside the running one and
    /// relaunches from there.
    /// </summary>
    public void InstallAndRelaunch(string packagePath, string version)
    {
        string current = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
        string target = Path.Combine(Path.GetDirectoryName(current)!, $"RalneTec-{version}");
        ZipFile.ExtractToDirectory(packagePath, target, overwriteFiles: true);
        string program = Path.Combine(target, Path.GetFileName(Environment.ProcessPath!));
        if (!File.Exists(program))
        {
            throw new InvalidDataException($"The package for {version} holds no {Path.GetFileName(program)}.");
        }

        File.WriteAllText(Path.Combine(target, PreviousVersionFileName), current);
        relaunch(program);
    }

    /// <summary>
    /// Removes the folder an earlier side-by-side update replaced. When it can't be removed yet
    /// (the old copy may still be exiting), a later launch tries again.
    /// </summary>
    public static void RemovePreviousVersion()
    {
        string note = Path.Combine(AppContext.BaseDirectory, PreviousVersionFileName);
        try
        {
            if (!File.Exists(note))
            {
                return;
            }

            string previous = File.ReadAllText(note).Trim();
            if (Directory.Exists(previous))
            {
                Directory.Delete(previous, recursive: true);
            }
            File.Delete(note);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
        }
    }
}
