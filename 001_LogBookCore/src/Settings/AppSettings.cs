namespace LogBook.Core.Settings;

using LogBook.Core.Cabrillo;
using LogBook.Core.Contest;

/// <summary>
/// All the program's settings (JSON, in the data folder).
/// </summary>
public sealed class AppSettings
{
    /// <summary>Display language. Empty = the default.</summary>
    public string Language { get; set; } = string.Empty;

    /// <summary>First-run wizard completed at least once.</summary>
    public bool FirstRunCompleted { get; set; }

    /// <summary>Font scale of the whole UI (1 = follow the display scaling; e.g. 1.25 = 25% larger).</summary>
    public double UiScale { get; set; } = 1.0;

    /// <summary>Colour theme.</summary>
    public ThemeMode Theme { get; set; }

    /// <summary>The contact statistics panel under the QSO entry.</summary>
    public bool ShowContactStats { get; set; } = true;

    /// <summary>The map is shown in its own window.</summary>
    public bool MapDetached { get; set; }

    /// <summary>The unit distances are shown in.</summary>
    public DistanceUnit DistanceUnit { get; set; }

    /// <summary>The main window's position and size.</summary>
    public WindowPlacement? MainWindow { get; set; }

    /// <summary>The name of the log page layout in use.</summary>
    public string LayoutProfile { get; set; } = "default";

    /// <summary>The log list look: row colour, size, font and the columns.</summary>
    public LogViewSettings LogView { get; set; } = new();

    /// <summary>Which database the program uses (see <see cref="RemoteDatabaseSettings"/>).</summary>
    public DatabaseKind DatabaseKind { get; set; }

    /// <summary>Local database path (empty = <c>logbook.sqlite</c> in the data folder).</summary>
    public string? SqlitePath { get; set; }

    /// <summary>The remote connection's settings — the password in <c>secrets/</c>, not in here.</summary>
    public RemoteDatabaseSettings RemoteDatabase { get; set; } = new();

    /// <summary>The managed logs (several logs may be online on a remote database).</summary>
    public List<LogbookEntry> Logbooks { get; set; } = new();

    /// <summary>The map window's position and size.</summary>
    public string MapWindowBounds { get; set; } = "";

    /// <summary>How often the log window picks up changes made by other stations in the remote log (sec, 0 = doesn't).</summary>
    public int SharedRefreshSeconds { get; set; } = 15;

    /// <summary>Rig setup.</summary>
    public CatSettings Cat { get; set; } = new();

    /// <summary>The online lookup and "the other fields" filling.</summary>
    public LookupSettings Lookup { get; set; } = new();

    /// <summary>Resource update: CTY.DAT and the club lists.</summary>
    public ResourceSettings Resources { get; set; } = new();

    /// <summary>Backup: where it goes, how many versions, and when.</summary>
    public BackupSettings Backup { get; set; } = new();

    /// <summary>DX cluster connection.</summary>
    public ClusterSettings Cluster { get; set; } = new();

    /// <summary>Antenna pointing (your own rotator).</summary>
    public RotatorSettings Rotator { get; set; } = new();

    /// <summary>Confirmation upload (QRZ.com, eQSL.cc, Club Log and others).</summary>
    public UploadSettings Upload { get; set; } = new();

    /// <summary>Letting other programs in and sending data out (UDP/TCP, external programs).</summary>
    public LinkSettings Links { get; set; } = new();

    /// <summary>Award calculation.</summary>
    public AwardSettings Awards { get; set; } = new();

    /// <summary>Contest logging mode.</summary>
    public ContestSettings Contest { get; set; } = new();

    /// <summary>The Cabrillo export's header.</summary>
    public CabrilloHeader CabrilloHeader { get; set; } = new();

    /// <summary>The Cabrillo export's options.</summary>
    public CabrilloOptions CabrilloOptions { get; set; } = new();
}
