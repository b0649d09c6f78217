namespace LogBook.Core.Settings;

/// <summary>
/// The online callsign lookup (QRZ.com, HamQTH) and filling the QSO entry with its result.
/// The passwords are not stored here.
/// </summary>
public sealed class LookupSettings
{
    /// <summary>Look up on QRZ.com.</summary>
    public bool QrzEnabled { get; set; }

    /// <summary>The QRZ.com user name.</summary>
    public string QrzUser { get; set; } = "";

    /// <summary>Look up on HamQTH.</summary>
    public bool HamQthEnabled { get; set; }

    /// <summary>The HamQTH user name.</summary>
    public string HamQthUser { get; set; } = "";

    /// <summary>Ask HamQTH before QRZ.com.</summary>
    public bool HamQthFirst { get; set; }

    /// <summary>Fill the QSO entry with the lookup result.</summary>
    public bool FillForm { get; set; } = true;

    /// <summary>Use the full name instead of the first name.</summary>
    public bool FullName { get; set; }

    /// <summary>How many days a lookup result is kept.</summary>
    public int CacheDays { get; set; } = 30;
}
