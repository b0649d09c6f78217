namespace LogBook.Core.Settings;

/// <summary>
/// One log to use: the local database or a remote (MariaDB) one — in the remote case the host and the
/// log's database name (each with its own login). Several logs may be online at once on a network;
/// which one the main window works with is picked from the list.
/// </summary>
public sealed class LogbookEntry
{
    /// <summary>What to call the log in the list (the database name if empty).</summary>
    public string Name { get; set; } = "";

    /// <summary>Which database type this log uses (Local or Remote).</summary>
    public DatabaseKind Kind { get; set; }

    /// <summary>The database server's host (empty for a local log).</summary>
    public string Host { get; set; } = "";

    /// <summary>The database server's port (one log may be on another port than another one on the same server).</summary>
    public int Port { get; set; } = 3306;

    /// <summary>The log's database name on that server.</summary>
    public string Database { get; set; } = "";

    /// <summary>The login name on that server (the password is stored machine-bound, in secrets/ — per log).</summary>
    public string User { get; set; } = "";

    /// <summary>The SQLite file of a local log (null for a remote log).</summary>
    public string? SqlitePath { get; set; }

    /// <summary>Are two entries the same log — by kind, local file path or remote host/port/database.</summary>
    public bool SameLog(LogbookEntry o)
        => Kind == o.Kind && (Kind == DatabaseKind.Sqlite
            ? string.Equals(FullPath(SqlitePath), FullPath(o.SqlitePath), StringComparison.OrdinalIgnoreCase)
            : string.Equals(Host, o.Host, StringComparison.OrdinalIgnoreCase) && Port == o.Port
              && string.Equals(Database, o.Database, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// An empty or null path becomes "", so two local entries without a file count as the same log.
    /// Relative paths are resolved against the current directory, so "a.sqlite" matches its
    /// absolute form, ignoring case.
    /// </summary>
    private static string FullPath(string? path)
        => string.IsNullOrEmpty(path) ? "" : System.IO.Path.GetFullPath(path);
}

/// <summary>
/// The remote database's connection details (safe, no secret — the password lives machine-bound
/// in <c>secrets/</c>). The elements of a multi-log setup live in <see cref="LogbookEntry"/>;
/// these are the remote database server's ones.
/// </summary>
public sealed class RemoteDatabaseSettings
{
    /// <summary>The database server's host (name or IP).</summary>
    public string Host { get; set; } = "";
    /// <summary>TCP port (3306 for MariaDB).</summary>
    public int Port { get; set; } = 3306;
    /// <summary>Database name of the log.</summary>
    public string Database { get; set; } = "logbook";
    /// <summary>Username (the password lives in <c>secrets/</c>).</summary>
    public string User { get; set; } = "";
}
