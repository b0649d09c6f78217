/*
 * Loads and saves RotoSettings as indented JSON, with enums written as names, in a folder chosen
 * once from ROTOSTATION_DATA or else the AppData RotoStation folder. Load reads settings.json when
 * it exists, otherwise seeds values from the installer's rotostation.ini. Any read or parse
 * failure falls back to defaults, and Normalize runs before every result is returned. Save writes
 * through a temporary file and swallows every error.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RotoStation;

/// <summary>
/// Preferenze di RotoStation:
///   installato: %AppData%\RotoStation
///   sviluppo  : variabile ROTOSTATION_DATA
/// </summary>
public static class SettingsStore
{
    static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// An empty variable counts as unset, so only a non-empty value overrides the AppData default.
    /// </summary>
    public static string Folder { get; } =
        Environment.GetEnvironmentVariable("ROTOSTATION_DATA") is { Length: > 0 } env
            ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RotoStation");

    static string FilePath => Path.Combine(Folder, "settings.json");
    public static string UserLanguageFolder => Path.Combine(Folder, "lang");

    public static RotoSettings Load()
    {
        RotoSettings s;
        try
        {
            // A file that deserializes to null, such as the literal null, also yields defaults.
            s = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<RotoSettings>(File.ReadAllText(FilePath), Json) ?? new RotoSettings()
                : FromInstaller();
        }
        catch (Exception) { s = new RotoSettings(); }
        s.Normalize();
        return s;
    }

    public static void Save(RotoSettings s)
    {
        try
        {
            Directory.CreateDirectory(Folder);
            var tmp = FilePath + ".tmp";
            // Writing to the .tmp file first means a failed write leaves the previous
            // settings.json untouched.
            File.WriteAllText(tmp, JsonSerializer.Serialize(s, Json));
            File.Move(tmp, FilePath, overwrite: true);
        }
        catch (Exception) { /* preferenze non essenziali: mai bloccare l avvio */ }
    }

    /// <summary>Prima immagine: valori scritti dall installer in rotostation.ini accanto al programma.</summary>
    public static RotoSettings FromInstaller()
    {
        var s = new RotoSettings();
        try
        {
            var ini = Path.Combine(AppContext.BaseDirectory, "rotostation.ini");
            if (!File.Exists(ini)) return s;
            var lines = File.ReadAllLines(ini);
            // Matches trimmed lines case-insensitively and returns the first non-empty value, e.g.
            // "porta= com3" gives "com3"; it returns null if the key is absent.
            string? V(string key) => lines.Select(l => l.Trim())
                .Where(l => l.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                .Select(l => l[(key.Length + 1)..].Trim()).FirstOrDefault(v => v.Length > 0);

            if (V("Lingua") is { } la) s.Language = la.ToLowerInvariant();
            // Only model numbers above 1 switch the backend to Hamlib.
            if (int.TryParse(V("Modello"), System.Globalization.CultureInfo.InvariantCulture, out var m) && m > 1)
            { s.Backend = RotorBackend.Hamlib; s.HamlibModel = m; }
            if (V("Elevazione") == "1") s.Elevation = true;
            // The port is uppercased only on Windows, so "com3" becomes "COM3".
            if (V("Porta") is { } pt) s.Port = OperatingSystem.IsWindows() ? pt.ToUpperInvariant() : pt;
            if (int.TryParse(V("Velocita"), System.Globalization.CultureInfo.InvariantCulture, out var b) && b >= 0) s.Baud = b;
            // A missing or unknown travel value falls back to 0 to 360.
            switch (V("Corsa")?.ToLowerInvariant())
            {
                case "sud180": s.Min = -180; s.Max = 180; break;
                case "nord450": s.Min = 0; s.Max = 450; break;
                default: s.Min = 0; s.Max = 360; break;
            }
        }
        catch (Exception) { }
        // If parsing throws partway, the fields already assigned are kept.
        return s;
    }
}
