using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(LogBook.Tests.TestApp))]
// RotoStation's rotor service and settings are one shared instance, as in the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogBook.Tests;

public static class TestApp
{
    /// <summary>RotoStation's settings folder, fixed before anything reads it.</summary>
    public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "rotostation-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void Init()
    {
        if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
        Environment.SetEnvironmentVariable("ROTOSTATION_DATA", DataFolder);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<RotoStation.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
