/*
 * Decides developer mode at startup from a marker file beside the executable and passes the result
 * to DeveloperModeContext. ComTransportDebugLog flags can force the result without looking at the
 * disk.
 */
using TalteVik.Domain.Runtime;
using TalteVik.Infrastructure.Diagnostics;

namespace TalteVik.Infrastructure.Runtime;

/// <summary>Resolves whether <c>TalteVik.DeveloperMode.dll</c> exists beside the executable and communicates it to the UI assembly.</summary>
public static class DeveloperModeResolver
{
    public const string MarkerDllFileName = "TalteVik.DeveloperMode.dll";

    /// <summary>Returns true when the marker DLL is present. Can be overridden by a committed developer flag for manual testing.</summary>
    public static bool Resolve()
    {
        // When the use-override flag is on, its value is returned and the file check is skipped,
        // so a missing process path does not throw.
        if (ComTransportDebugLog.TALTEVIK_DEVELOPER_MODE_USE_OVERRIDE)
            return ComTransportDebugLog.TALTEVIK_DEVELOPER_MODE_OVERRIDE_VALUE;

        // Throws when the process path or its directory cannot be found. Only File.Exists is used.
        var exeDir = Path.GetDirectoryName(Environment.ProcessPath ?? throw new InvalidOperationException("Environment.ProcessPath is null."));
        if (string.IsNullOrEmpty(exeDir))
            throw new InvalidOperationException("Executable directory could not be determined.");
        return File.Exists(Path.Combine(exeDir, MarkerDllFileName));
    }

    /// <summary>Call once from Program.Main before Application.Run.</summary>
    public static void InitializeProcessMode() => DeveloperModeContext.Initialize(Resolve());
}
