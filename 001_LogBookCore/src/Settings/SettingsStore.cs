namespace LogBook.Core.Settings;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Settings read/write in <c>settings.json</c> beside the database (one data folder = portable).
/// Sensitive data is deliberately not here, but in the <c>secrets/</c> subfolder.
/// </summary>
public sealed class SettingsStore
{
    /// <summary>
    /// Enums are stored by name, so reordering enum members keeps old files readable. Renaming a
    /// member makes Load fail, set the file aside and fall back to defaults.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>Uses the data folder whose <c>settings.json</c> will be read and written (created if missing).</summary>
    public SettingsStore(string dataFolder)
    {
        DataFolder = dataFolder;
        // This does nothing when the folder exists. It keeps Save from failing on a missing
        // folder.
        Directory.CreateDirectory(dataFolder);
    }

    /// <summary>The data folder (settings.json, logbook.sqlite, callbook/, layouts/, secrets/ beside each other).</summary>
    public string DataFolder { get; }

    /// <summary>The main settings file's path (JSON, rewritten with <see cref="Save"/>).</summary>
    public string SettingsPath => Path.Combine(DataFolder, "settings.json");
    /// <summary>The local SQLite log's default database file (under the data folder).</summary>
    public string DefaultDatabasePath => Path.Combine(DataFolder, "logbook.sqlite");
    /// <summary>The log-page layout files' folder.</summary>
    public string LayoutFolder => Path.Combine(DataFolder, "layouts");
    /// <summary>User translations' folder.</summary>
    public string UserLanguageFolder => Path.Combine(DataFolder, "lang");
    /// <summary>Backup zips' folder.</summary>
    public string BackupFolder => Path.Combine(DataFolder, "backup");
    /// <summary>Downloaded resource files (CTY.DAT, club member lists).</summary>
    public string CallbookFolder => Path.Combine(DataFolder, "callbook");
    /// <summary>Secret files (stored passwords).</summary>
    public string SecretsFolder => Path.Combine(DataFolder, "secrets");

    /// <summary>The default data folder (%AppData%\LogBook).</summary>
    public static string DefaultDataFolder() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LogBook");

    /// <summary>Settings load (defaults if none, or in broken case — the broken file is set aside).</summary>
    public AppSettings Load()
    {
        // A missing file gives defaults and writes nothing. Properties missing from an existing
        // file keep their initializer defaults.
        if (!File.Exists(SettingsPath)) return new AppSettings();
        try
        {
            // A file holding the JSON literal null also yields defaults.
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath), Options) ?? new AppSettings();
        }
        catch (JsonException)
        {
            // Only JSON errors are caught; I/O errors propagate. The bad file stays in place, so
            // the next Save replaces it, and each new failure overwrites the earlier .broken copy.
            File.Copy(SettingsPath, SettingsPath + ".broken", overwrite: true);
            return new AppSettings();
        }
    }

    /// <summary>Saving the settings.</summary>
    public void Save(AppSettings settings)
    {
        // The file is written beside the target and then moved over it. A failure while writing
        // leaves the previous settings.json whole, and a leftover .tmp is overwritten next time.
        var tmp = SettingsPath + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(settings, Options));
        File.Move(tmp, SettingsPath, overwrite: true);
    }
}

/// <summary>
/// The description stored in a config backup zip: which program and computer wrote it, and which log it holds.
/// </summary>
public sealed class ConfigBackupInfo
{
    /// <summary>The program name stamped into the zip.</summary>
    public string Program { get; set; } = "LogStation";

    /// <summary>The writing program's own version.</summary>
    public string Version { get; set; } = "";

    /// <summary>The computer name.</summary>
    public string Computer { get; set; } = "";

    /// <summary>The log's own callsign at the time.</summary>
    public string Callsign { get; set; } = "";

    /// <summary>The database kind — the server name below is only meaningful for a remote one.</summary>
    public DatabaseKind DatabaseKind { get; set; }

    /// <summary>The log's own locator at the time.</summary>
    public string Locator { get; set; } = "";

    /// <summary>The local log's path, or the remote server's name for a remote log.</summary>
    public string Server { get; set; } = "";

    /// <summary>Whether the zip includes the log.</summary>
    public bool HasLog { get; set; }

    /// <summary>How many QSOs are in it.</summary>
    public int LogQsos { get; set; }

    /// <summary>When it was written (UTC).</summary>
    public DateTime CreatedUtc { get; set; }
}
