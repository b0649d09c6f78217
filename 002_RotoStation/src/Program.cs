using Avalonia;
using System;

namespace RotoStation
{
    internal static class Program
    {
        // One instance only; a second launch signals the running one to come forward.
        private const string ActivateEventName = @"Local\RotoStation.Activate";
        public static event Action? ActivateRequested;

        [STAThread]
        public static void Main(string[] args)
        {
            using var instance = new System.Threading.Mutex(false,
                @"Local\RotoStation.SingleInstance");
            bool owner;
            // WaitOne(0) tests ownership without blocking. An abandoned mutex means the last
            // holder died without releasing it, and ownership still passes to this process.
            try { owner = instance.WaitOne(0); }
            catch (System.Threading.AbandonedMutexException) { owner = true; }
            if (!owner)
            {
                try
                {
                    // This is a second launch: wake the running instance if its event exists. Any
                    // failure is ignored because this process returns at once either way.
                    if (System.Threading.EventWaitHandle.TryOpenExisting(
                            ActivateEventName, out var h))
                    { h.Set(); h.Dispose(); }
                }
                catch (Exception) { }
                return;
            }
            // AutoReset lets each Set release exactly one wait, so every launch attempt raises
            // ActivateRequested once. Named events exist only on Windows; elsewhere a second
            // launch just ends.
            using var activate = OperatingSystem.IsWindows()
                ? new System.Threading.EventWaitHandle(
                    false, System.Threading.EventResetMode.AutoReset, ActivateEventName)
                : null;
            // Runs in the background so it never keeps the process alive. ActivateRequested is
            // raised on this thread, not the UI thread.
            if (activate != null)
            new System.Threading.Thread(() =>
            {
                while (activate.WaitOne()) ActivateRequested?.Invoke();
            })
            { IsBackground = true, Name = "RotoStation activate" }.Start();
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            // Once the window has closed, end the process outright.
            Environment.Exit(0);
        }

        public static AppBuilder BuildAvaloniaApp() {
            var builder = AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
            // On Windows, ask for Segoe UI by name; Inter stays loaded as the
            // fallback where it is missing.
            if (OperatingSystem.IsWindows()) {
                string fonts = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                // Prefer the variable Segoe UI where installed, else the static one.
                string? windowsUI =
                    System.IO.File.Exists(System.IO.Path.Combine(fonts, "SegUIVar.ttf"))
                        ? "Segoe UI Variable Text"
                        : System.IO.File.Exists(System.IO.Path.Combine(fonts, "segoeui.ttf"))
                            ? "Segoe UI"
                            : null;
                // With neither font file present, the default family is left as Inter.
                if (windowsUI != null)
                    builder = builder.With(new Avalonia.Media.FontManagerOptions { DefaultFamilyName = windowsUI });
            }
            return builder;
        }
    }
}
