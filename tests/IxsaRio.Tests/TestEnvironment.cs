using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxsaRio.Tests;

/// <summary>
/// Points LocalApplicationData (XDG_DATA_HOME on Linux) at a folder made for this run, so the
/// database, licence file and PDFs the code writes there stay out of the user's data.
/// </summary>
internal static class TestEnvironment
{
    public static string DataHome { get; } =
        Directory.CreateTempSubdirectory("ixsario-tests-").FullName;

    [ModuleInitializer]
    internal static void Init() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
}
