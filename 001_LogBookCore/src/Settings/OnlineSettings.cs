namespace LogBook.Core.Settings;

/// <summary>
/// The confirmation-upload services' user settings: each one's toggle and last download, eQSL's
/// account/nickname, the LOTW and TQSL details (the passwords stay in <c>secrets/</c>).
/// </summary>
public sealed class UploadSettings
{
    /// <summary>QRZ.com log upload.</summary>
    public ServiceUploadSetting Qrz { get; set; } = new();

    /// <summary>eQSL.cc.</summary>
    public ServiceUploadSetting Eqsl { get; set; } = new();

    /// <summary>Club Log.</summary>
    public ServiceUploadSetting ClubLog { get; set; } = new();

    /// <summary>HRDLog.net.</summary>
    public ServiceUploadSetting HrdLog { get; set; } = new();

    /// <summary>HamQTH.</summary>
    public ServiceUploadSetting HamQth { get; set; } = new();

    /// <summary>LOTW upload (signed with TQSL; not automatic by default).</summary>
    public ServiceUploadSetting Lotw { get; set; } = new() { Auto = false };

    /// <summary>The eQSL account (its password is in <c>secrets/</c>).</summary>
    public string EqslUser { get; set; } = "";

    /// <summary>eQSL's QTH nickname.</summary>
    public string EqslQthNickname { get; set; } = "";

    /// <summary>The TQSL program's full path.</summary>
    public string TqslPath { get; set; } = "";

    /// <summary>The TQSL station location name (empty = TQSL's default).</summary>
    public string LotwLocation { get; set; } = "";

    /// <summary>The LOTW login name (empty = not set yet).</summary>
    public string LotwUser { get; set; } = "";

    /// <summary>Club Log account e-mail address.</summary>
    public string ClubLogEmail { get; set; } = "";

    /// <summary>Club Log callsign (empty = the log's own callsign).</summary>
    public string ClubLogCallsign { get; set; } = "";

    /// <summary>HRDLog.net callsign (empty = the log's own callsign).</summary>
    public string HrdLogCallsign { get; set; } = "";

    /// <summary>Fill the QSL fields from the LOTW download.</summary>
    public bool FillFromLotw { get; set; } = true;

    /// <summary>Re-upload the edited ones.</summary>
    public bool ResendEdited { get; set; } = true;
}

/// <summary>
/// One confirmation-upload service's setting.
/// </summary>
public sealed class ServiceUploadSetting
{
    /// <summary>Include in the upload.</summary>
    public bool Enabled { get; set; }

    /// <summary>Upload immediately when the QSO is saved.</summary>
    public bool Auto { get; set; } = true;

    /// <summary>The last confirmation download.</summary>
    public DateTime? LastDownloadUtc { get; set; }
}
