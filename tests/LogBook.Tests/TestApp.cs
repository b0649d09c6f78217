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
        // Made empty here, so a test that writes into it needs no other test to have saved first.
        Directory.CreateDirectory(DataFolder);
        Environment.SetEnvironmentVariable("ROTOSTATION_DATA", DataFolder);
    }

    /// <summary>A loopback UDP port that is free now, with the one above it free too (PST replies there).</summary>
    public static int FreeUdpPort()
    {
        while (true)
        {
            using var probe = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0));
            var port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint!).Port;
            if (port >= 65534) continue;
            try { using var next = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port + 1)); }
            catch (System.Net.Sockets.SocketException) { continue; }
            return port;
        }
    }

    /// <summary>A pseudo-terminal, held open by its master, as a serial rotor port that opens but never answers.</summary>
    public static (int Master, string Port) OpenPty()
    {
        int master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
        if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) throw new IOException("no pseudo-terminal");
        return (master, System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ptsname(master))!);
    }

    /// <summary>How many of this process's descriptors are open on the path.</summary>
    public static int OpenDescriptors(string path) =>
        new DirectoryInfo("/proc/self/fd").GetFiles().Count(f => f.LinkTarget == path);

    [System.Runtime.InteropServices.DllImport("libc")] private static extern int posix_openpt(int flags);
    [System.Runtime.InteropServices.DllImport("libc")] private static extern int grantpt(int fd);
    [System.Runtime.InteropServices.DllImport("libc")] private static extern int unlockpt(int fd);
    [System.Runtime.InteropServices.DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [System.Runtime.InteropServices.DllImport("libc")] public static extern int close(int fd);

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<RotoStation.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
