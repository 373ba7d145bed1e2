using System.Runtime.CompilerServices;

namespace CPU_Benchmark.Tests;

internal static class TemporaryAppData
{
    // Runs before any test: the program's files then go to a temporary folder, not the user's.
    [ModuleInitializer]
    internal static void Use()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("cpu-benchmark-tests").FullName);
    }
}
