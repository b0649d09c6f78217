using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LogBook.Core.Settings;

/// <summary>
/// Configuration backup: a zip of settings+layouts(+user languages), optionally the log.
/// Restored at next start (apply-on-start): settings hold open file handles
/// while the app runs, so replacing them live would be unsafe.
/// </summary>
public static class ConfigBackup
{
    public const string InfoEntry = "backup.json";
    public const string SettingsEntry = "settings.json";
    public const string LogEntry = "log/logbook.sqlite";

    private static readonly JsonSerializerOptions Json = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static string PendingFolder(SettingsStore store) => Path.Combine(store.DataFolder, "restore-pending");

    /// <summary>Create the backup zip (settings, layouts, user languages and optionally a log snapshot).</summary>
    public static void Create(string zipPath, SettingsStore store, ConfigBackupInfo info, string? logSnapshot)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipPath))!);
        // The zip is built under a ".part" name and moved into place only when complete, so an
        // interrupted backup never leaves a truncated file under the final name or destroys the
        // previous backup.
        var tmp = zipPath + ".part";
        if (File.Exists(tmp))
            File.Delete(tmp);
        using (var zip = ZipFile.Open(tmp, ZipArchiveMode.Create))
        {
            // This is set before the manifest is written, so backup.json records whether the log
            // entry follows. A missing snapshot gives false instead of a failed backup.
            info.HasLog = logSnapshot is not null && File.Exists(logSnapshot);
            using (var s = zip.CreateEntry(InfoEntry).Open())
                JsonSerializer.Serialize(s, info, Json);
            if (File.Exists(store.SettingsPath))
                zip.CreateEntryFromFile(store.SettingsPath, SettingsEntry);
            AddFolder(zip, store.LayoutFolder, "layouts");
            AddFolder(zip, store.UserLanguageFolder, "lang");
            if (info.HasLog)
                zip.CreateEntryFromFile(logSnapshot!, LogEntry);
        }
        if (File.Exists(zipPath))
            File.Delete(zipPath);
        File.Move(tmp, zipPath);
    }

    private static void AddFolder(ZipArchive zip, string folder, string name)
    {
        if (!Directory.Exists(folder))
            return;
        foreach (var f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            zip.CreateEntryFromFile(f, name + "/" + Path.GetRelativePath(folder, f).Replace('\\', '/'));
    }

    /// <summary>Read the manifest of a backup (null if not a valid backup).</summary>
    public static ConfigBackupInfo? ReadInfo(string zipPath)
    {
        try
        {
            using var zip = ZipFile.OpenRead(zipPath);
            var entry = zip.GetEntry(InfoEntry);
            // A zip counts as a backup only if it has both the manifest and settings.json.
            // HasPending takes a staged settings.json as the sign of a pending restore.
            if (entry is null || zip.GetEntry(SettingsEntry) is null)
                return null;
            using var s = entry.Open();
            return JsonSerializer.Deserialize<ConfigBackupInfo>(s, Json);
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or JsonException)
        {
            return null;
        }
    }

    /// <summary>Extract the backup into the pending folder (applied on next start).</summary>
    public static void Stage(string zipPath, SettingsStore store, bool withLog)
    {
        var pending = PendingFolder(store);
        // A previous staging is wiped so its leftover files cannot mix with this backup.
        if (Directory.Exists(pending))
            Directory.Delete(pending, true);
        Directory.CreateDirectory(pending);
        using var zip = ZipFile.OpenRead(zipPath);
        // The trailing separator keeps a sibling such as "restore-pending2" from passing the
        // prefix check.
        var root = Path.GetFullPath(pending) + Path.DirectorySeparatorChar;
        foreach (var entry in zip.Entries)
        {
            // Directory entries are skipped. Folders are created from each file's target path
            // instead.
            if (entry.FullName.EndsWith('/'))
                continue;
            if (entry.FullName == LogEntry && !withLog)
                continue;
            var target = Path.GetFullPath(Path.Combine(pending, entry.FullName));
            if (!target.StartsWith(root, StringComparison.Ordinal))
                continue; // zip-slip guard
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            entry.ExtractToFile(target, true);
        }
    }

    /// <summary>True if the pending folder holds a staged restore.</summary>
    public static bool HasPending(SettingsStore store) => File.Exists(Path.Combine(PendingFolder(store), SettingsEntry));

    /// <summary>Whether the last startup actually applied a staged restore.</summary>
    public static bool LastApplied { get; private set; }

    /// <summary>
    /// Move the restored log into place (after the database is opened): the previous one is kept
    /// in backups/before-restore-*. SQLite sidecar files are removed first.
    /// </summary>
    public static void PlaceLog(string stagedLog, string databasePath, SettingsStore store, DateTime nowUtc)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath))!);
        if (File.Exists(databasePath))
        {
            // Uses the same stamp format as ApplyPending, so with the same nowUtc the old log goes
            // into the same before-restore folder as the saved settings.
            var before = Path.Combine(store.BackupFolder, "before-restore-" + nowUtc.ToString("yyyyMMdd-HHmmss"));
            Directory.CreateDirectory(before);
            File.Move(databasePath, Path.Combine(before, Path.GetFileName(databasePath)), true);
        }
        // SQLite would apply leftover -wal/-shm files from the previous database to the restored
        // file, so they are deleted before the move.
        foreach (var side in new[] { "-wal", "-shm" })
            if (File.Exists(databasePath + side))
                File.Delete(databasePath + side);
        File.Move(stagedLog, databasePath, true);
    }

    /// <summary>
    /// Apply a staged restore at startup, before any file is opened: current
    /// settings/layouts are first copied to backups/before-restore-*.
    /// The optional log replacement is deferred: returns the path of the staged log file for
    /// <see cref="PlaceLog"/> (after the database is opened), or null.
    /// </summary>
    public static string? ApplyPending(SettingsStore store, DateTime nowUtc)
    {
        // This is reset on every call, so it reflects only the current startup.
        LastApplied = false;
        var pending = PendingFolder(store);
        if (!HasPending(store))
            return null;
        LastApplied = true;
        var before = Path.Combine(store.BackupFolder, "before-restore-" + nowUtc.ToString("yyyyMMdd-HHmmss"));
        Directory.CreateDirectory(before);

        if (File.Exists(store.SettingsPath))
            File.Copy(store.SettingsPath, Path.Combine(before, SettingsEntry), true);
        File.Copy(Path.Combine(pending, SettingsEntry), store.SettingsPath, true);

        ReplaceFolder(Path.Combine(pending, "layouts"), store.LayoutFolder, Path.Combine(before, "layouts"));
        var langSrc = Path.Combine(pending, "lang");
        if (Directory.Exists(langSrc))
        {
            Directory.CreateDirectory(store.UserLanguageFolder);
            // Only top-level language files are copied, on top of the existing ones. Unlike
            // layouts, nothing is removed and no before-restore copy is made.
            foreach (var f in Directory.GetFiles(langSrc))
            {
                File.Copy(f, Path.Combine(store.UserLanguageFolder, Path.GetFileName(f)), true);
            }
        }

        var staged = Path.Combine(pending, LogEntry.Replace('/', Path.DirectorySeparatorChar));
        if (File.Exists(staged))
        {
            // The staged log is copied out of the pending folder before that folder is deleted, so
            // the returned path stays valid for PlaceLog, which moves it into place.
            var deferredLog = Path.Combine(store.DataFolder, "restore-log.sqlite");
            File.Copy(staged, deferredLog, true);
            Directory.Delete(pending, true);
            return deferredLog;
        }
        Directory.Delete(pending, true);
        return null;
    }

    /// <summary>
    /// The current folder is moved to `keep` (replacing an older copy) and rebuilt from the staged
    /// files, so files that exist only in the old folder do not stay in `to`. If `from` is missing,
    /// the current folder stays as it is.
    /// </summary>
    private static void ReplaceFolder(string from, string to, string keep)
    {
        if (!Directory.Exists(from))
            return;
        if (Directory.Exists(to))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(keep)!);
            if (Directory.Exists(keep))
                Directory.Delete(keep, true);
            Directory.Move(to, keep);
        }
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(f, target, true);
        }
    }
}
