/*
 * Turns a feature on when a marker file sits in the executable's directory, and passes that result
 * to AbcCoreInterfaceContext once at startup.
 */
using TalteVik.Domain.Runtime;

namespace TalteVik.Infrastructure.Runtime;

/// <summary>Resolves whether <c>TalteVik.AbcCoreInterface.dll</c> exists beside the executable and communicates it to the UI assembly.</summary>
public static class AbcCoreInterfaceResolver
{
    public const string MarkerDllFileName = "TalteVik.AbcCoreInterface.dll";

    /// <summary>Returns true when the marker DLL is present — it can be deleted or copied to toggle ABC HiDef at runtime.</summary>
    public static bool Resolve()
    {
        // A missing process path or directory throws instead of returning false. Only the file's
        // existence is checked; the file is never loaded.
        var exeDir = Path.GetDirectoryName(Environment.ProcessPath ?? throw new InvalidOperationException("Environment.ProcessPath is null."));
        if (string.IsNullOrEmpty(exeDir))
            throw new InvalidOperationException("Executable directory could not be determined.");
        return File.Exists(Path.Combine(exeDir, MarkerDllFileName));
    }

    /// <summary>Call once from Program.Main before Application.Run.</summary>
    public static void InitializeProcessMode() => AbcCoreInterfaceContext.Initialize(Resolve());
}
