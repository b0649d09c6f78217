/*
 * Starts the Avalonia application by loading saved settings, choosing the UI language and applying
 * the theme. Settings are loaded first because the language choice, the theme and the rotor start
 * all read them. Sharp text options are attached to every top-level as it loads. On desktop
 * lifetimes only, the shared rotor service starts before the main window is created and is
 * disposed when shutdown is requested.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using LogBook.Core.Settings;

namespace RotoStation;

public partial class App : Application
{
    /// <summary>Live settings shared by every view.</summary>
    public static RotoSettings Settings { get; private set; } = new();

    /// <summary>The one Rotor driver, shared by every view.</summary>
    public static RotorService Rotor { get; } = new();

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        Settings = SettingsStore.Load();
        L.Loc.SetLanguage(PickLanguage(Settings.Language));
        ApplyTheme(Settings.Theme);

        // Sharp hinting for the Cascadia-rendered VFO.
        TextOptions sharp = new()
        {
            TextRenderingMode = Avalonia.Media.TextRenderingMode.SubpixelAntialias,
            TextHintingMode = TextHintingMode.Strong,
            BaselinePixelAlignment = Avalonia.Media.BaselinePixelAlignment.Aligned,
        };
        // Runs as each TopLevel loads, so windows opened later also get the sharp text options.
        TopLevel.LoadedEvent.AddClassHandler<TopLevel>(
            (top, _) => TextOptions.SetTextOptions(top, sharp),
            RoutingStrategies.Direct | RoutingStrategies.Bubble);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Other lifetimes never start or dispose the rotor.
            Rotor.Start(Settings);
            desktop.MainWindow = new MainWindow();
            // Release the serial port and sockets on shutdown.
            desktop.ShutdownRequested += (_, _) => Rotor.Dispose();
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Saved language if supported, else system, else en.</summary>
    public static string PickLanguage(string saved)
    {
        var supported = L.Loc.AvailableLanguages().Select(l => l.Code)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // An empty saved value skips to the fallbacks. The match ignores case, so a saved "DE" is
        // returned as "DE" if "de" is supported.
        if (saved.Length > 0 && supported.Contains(saved)) return saved;

        // Any failure while reading or parsing the file is swallowed, and the choice falls through
        // to the system culture.
        try
        {
            // The second source is the Language property of LogBook's settings.json in the roaming
            // app data folder.
            string path = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "LogBook", "settings.json");
            if (File.Exists(path))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                if (doc.RootElement.TryGetProperty("Language", out var lang))
                {
                    string? l = lang.GetString();
                    if (l is { Length: > 0 } && supported.Contains(l)) return l;
                }
            }
        }
        catch (Exception) { }

        string sys = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // For example, a culture of fr-CA gives "fr", which is used only if supported; otherwise
        // the result is "en".
        return supported.Contains(sys) ? sys : "en";
    }

    /// <summary>Live-switches theme without restart.</summary>
    public static void ApplyTheme(ThemeMode mode)
    {
        // Has no effect before an Application instance exists.
        if (Current is null) return;
        // Any ThemeMode other than Light or Dark follows the system theme through Default.
        Current.RequestedThemeVariant = mode switch
        {
            ThemeMode.Light => ThemeVariant.Light,
            ThemeMode.Dark => ThemeVariant.Dark,
            _ => ThemeVariant.Default,
        };
    }
}
