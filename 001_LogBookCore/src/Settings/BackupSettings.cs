namespace LogBook.Core.Settings;

/// <summary>
/// Backup: where it goes, how many versions, and when.
/// Nothing secret in it — this too goes in the exportable settings JSON.
/// </summary>
public sealed class BackupSettings
{
    /// <summary>The folder of the backup zips (empty = the <c>backup/</c> subfolder of the data folder).</summary>
    public string Folder { get; set; } = "";

    /// <summary>How many previous versions are kept.</summary>
    public int Keep { get; set; } = 10;

    /// <summary>Back up at program start, if the last one was not today (UTC).</summary>
    public bool AutoAtStart { get; set; } = true;

    /// <summary>Put the ADIF export in the backup zip too.</summary>
    public bool WithAdif { get; set; } = true;

    /// <summary>Put the config in the backup zip too.</summary>
    public bool WithConfig { get; set; } = true;

    /// <summary>The last successful backup (UTC).</summary>
    public DateTime? LastUtc { get; set; }

    /// <summary>Name of the last zip (for the status line).</summary>
    public string LastFile { get; set; } = "";

    /// <summary>The last failed attempt's message (empty = none).</summary>
    public string LastError { get; set; } = "";
}
