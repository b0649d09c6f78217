namespace LogBook.Core.Settings;

/// <summary>
/// DX cluster connection: either a known node or a node of the user's own list.
/// </summary>
public sealed class ClusterSettings
{
    /// <summary>The cluster node to connect to.</summary>
    public string Node { get; set; } = "VE7CC";

    /// <summary>Automatic connection.</summary>
    public bool AutoConnect { get; set; }

    /// <summary>The startup commands after login, one per line (sent as typed).</summary>
    public string InitCommands { get; set; } = string.Empty;

    /// <summary>Connect automatically when the program starts.</summary>
    public bool ConnectAtStart { get; set; } = true;

    /// <summary>Keep only the spots the log marks as needed and discard the rest right away.</summary>
    public bool OnlyNeeded { get; set; }

    /// <summary>The cluster window's band filter (empty = all bands).</summary>
    public string Band { get; set; } = string.Empty;

    /// <summary>Maximum number of spots kept in the window list — the oldest ones are dropped.</summary>
    public int MaxSpots { get; set; } = 300;

    /// <summary>The user's own node list.</summary>
    public List<ClusterNodeSetting> CustomNodes { get; set; } = new();
}

/// <summary>One entry of the user's own node list: the display name and the connection (host, port).</summary>
public sealed class ClusterNodeSetting
{
    /// <summary>The name the node is picked by (e.g. "N0CALL-1").</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>The cluster node's host (DNS name or IP address).</summary>
    public string Host { get; set; } = string.Empty;

    /// <summary>The node's TCP port.</summary>
    public int Port { get; set; } = 23;
}
