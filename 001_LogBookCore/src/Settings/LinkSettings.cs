namespace LogBook.Core.Settings;

/// <summary>
/// Letting other programs in and sending data out (network): UDP/TCP links in (WSJT-X, N1MM+ and others)
/// plus program starting. Nothing secret.
/// </summary>
public sealed class LinkSettings
{
    /// <summary>ADIF over UDP, port 2240.</summary>
    public LinkPortSetting AdifUdp { get; set; } = new() { Enabled = true, Port = 2240 };

    /// <summary>WSJT-X (UDP, port 2237).</summary>
    public LinkPortSetting Wsjtx { get; set; } = new() { Enabled = false, Port = 2237 };

    /// <summary>N1MM+ (UDP, port 12060).</summary>
    public LinkPortSetting N1mm { get; set; } = new() { Enabled = false, Port = 12060 };

    /// <summary>TCP (port 1100).</summary>
    public LinkPortSetting Tcp { get; set; } = new() { Enabled = false, Port = 1100 };

    /// <summary>Accept datagrams and TCP connections from this computer only.</summary>
    public bool LocalOnly { get; set; } = true;

    /// <summary>Look the QSO received from another program up online too.</summary>
    public bool LookupReceived { get; set; } = true;

    /// <summary>Fill the QSO entry with the lookup result.</summary>
    public bool FollowInForm { get; set; } = true;

    /// <summary>External programs.</summary>
    public List<ExternalProgram> Programs { get; set; } = new();
}

/// <summary>One UDP/TCP input port.</summary>
public sealed class LinkPortSetting
{
    /// <summary>Enabled.</summary>
    public bool Enabled { get; set; }
    /// <summary>Port number.</summary>
    public int Port { get; set; }
}

/// <summary>
/// An external program: its name, path and launch arguments.
/// </summary>
public sealed class ExternalProgram
{
    /// <summary>The program's name.</summary>
    public string Name { get; set; } = "";

    /// <summary>The program (file) path.</summary>
    public string Path { get; set; } = "";

    /// <summary>Launch arguments.</summary>
    public string Arguments { get; set; } = "";

    /// <summary>Start it automatically.</summary>
    public bool AutoStart { get; set; }
}
