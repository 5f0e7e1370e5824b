/*
 * Reads build settings from the entry assembly's AssemblyMetadata attributes into a record, with
 * development defaults. Current is built once and supplies the backend URL that
 * APIClient.FromEnvironment falls back to. AppVersion is computed once for the User-Agent header.
 * ApplicationSupportDirectory tries to create its folder on every read.
 */
namespace RalneTec.Core;

using System.Reflection;

/// <summary>
/// App identity and environment, read from the executable's assembly metadata.
/// </summary>
public sealed record AppConfig
{
    public AppConfig(IReadOnlyDictionary<string, string> info)
    {
        // Each setting takes its metadata value, or a development default when that gives null.
        // UpdateFeedURLString alone stays null when unset.
        this.DisplayName = Text.NonEmpty(Value("RalneTecDisplayName")) ?? "RalneTec Dev";
        this.ApplicationIdentifier = Text.NonEmpty(Value("RalneTecApplicationIdentifier"))
            ?? "com.mivovan.ralnetec.dev";
        this.MenuBarBadge = Text.NonEmpty(Value("RalneTecMenuBarBadge")) ?? "D";
        this.BackendURLString = Text.NonEmpty(Value("RalneTecBackendURL")) ?? "http://localhost:8002";
        this.StorageDirectoryName = Text.NonEmpty(Value("RalneTecStorageDirectoryName")) ?? "RalneTec-Dev";
        this.CallbackScheme = Text.NonEmpty(Value("RalneTecCallbackScheme")) ?? "ralnetec-dev";
        this.UpdateFeedURLString = Text.NonEmpty(Value("RalneTecUpdateFeedURL"));

        // A missing key yields null instead of throwing.
        string? Value(string key)
        {
            return info.TryGetValue(key, out var value) ? value : null;
        }
    }

    public string DisplayName { get; init; }

    public string ApplicationIdentifier { get; init; }

    public string BackendURLString { get; init; }

    public string StorageDirectoryName { get; init; }

    public string CallbackScheme { get; init; }

    /// <summary>Badge text for this build.</summary>
    public string MenuBarBadge { get; init; }

    /// <summary>Update-feed location; null when not configured.</summary>
    public string? UpdateFeedURLString { get; init; }

    /// <summary>Per-app folder in LocalAppData, created when missing.</summary>
    public string ApplicationSupportDirectory
    {
        get
        {
            var path = Path.Combine(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create),
                this.StorageDirectoryName);
            // Failures from I/O or permissions are swallowed and the path is still returned, so
            // callers must cope with a folder that may not exist.
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return path;
        }
    }

    /// <summary>
    /// Built once at type initialization, so later changes to the metadata are not seen.
    /// </summary>
    public static AppConfig Current { get; } = new(EntryAssemblyMetadata());

    /// <summary>The running client's marketing version, for the User-Agent header and displays.</summary>
    public static string AppVersion { get; } = EntryAssemblyVersion();

    private static Dictionary<string, string> EntryAssemblyMetadata()
    {
        var result = new Dictionary<string, string>();
        // GetEntryAssembly can return null, which gives an empty map and therefore all defaults.
        var assembly = Assembly.GetEntryAssembly();
        if (assembly is null)
        {
            return result;
        }

        foreach (var attribute in assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
        {
            // Null values are skipped, and a repeated key keeps the last one seen.
            if (attribute.Value is not null)
            {
                result[attribute.Key] = attribute.Value;
            }
        }

        return result;
    }

    private static string EntryAssemblyVersion()
    {
        var assembly = Assembly.GetEntryAssembly();
        var informational = assembly?
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion;
        if (!string.IsNullOrEmpty(informational))
        {
            // Informational versions may carry SourceLink's +sha suffix — display only 1.2.3.
            return informational.Split('+')[0];
        }

        // An unset Build (-1) becomes 0, so version 1.4 reads as 1.4.0. With no assembly at all,
        // the fixed fallback applies.
        var version = assembly?.GetName().Version;
        return version is null
            ? "0.2.0"
            : $"{version.Major}.{version.Minor}.{Math.Max(0, version.Build)}";
    }
}
