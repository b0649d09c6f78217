namespace LogBook.Core.Domain;

// QSO DISPLAY modes vs ADIF modes. FT4, DMR, C4FM, FreeDV and JS8 are not
// modes in ADIF — FT4 is MFSK/FT4, the voice modes are
// DIGITALVOICE/<submode>, JS8 is MFSK/JS8.
//
// USB/LSB are distinct logged modes (SSB with sideband submode).
public static class ModeCatalog
{
    public enum ReportKind { Phone, Cw, Digital }

    public sealed record ModeEntry(string Display, string Mode, string? Submode, ReportKind Report)
    {
        /// <summary>
        /// RTTY, PSK and OLIVIA are Cw-kind, so they default to "599". SSTV and the digital voice
        /// modes are Phone-kind and get "59".
        /// </summary>
        public string DefaultRst => Report switch
        {
            ReportKind.Phone => "59",
            ReportKind.Cw => "599",
            _ => "-10",
        };
    }

    /// <summary>
    /// Find and Normalize take the first match, so Display values must stay unique.
    /// </summary>
    public static IReadOnlyList<ModeEntry> Modes { get; } =
    [
        new("USB", "SSB", "USB", ReportKind.Phone),
        new("LSB", "SSB", "LSB", ReportKind.Phone),
        new("CW", "CW", null, ReportKind.Cw),
        new("FT8", "FT8", null, ReportKind.Digital),
        new("FT4", "MFSK", "FT4", ReportKind.Digital),
        new("RTTY", "RTTY", null, ReportKind.Cw),
        new("PSK31", "PSK", "PSK31", ReportKind.Cw),
        new("PSK63", "PSK", "PSK63", ReportKind.Cw),
        new("FM", "FM", null, ReportKind.Phone),
        new("AM", "AM", null, ReportKind.Phone),
        new("JS8", "MFSK", "JS8", ReportKind.Digital),
        new("Q65", "MFSK", "Q65", ReportKind.Digital),
        new("FST4", "MFSK", "FST4", ReportKind.Digital),
        // Legacy weak-signal digital modes, each logged under its own ADIF
        // MODE rather than as a submode of MFSK.
        new("JT65", "JT65", null, ReportKind.Digital),
        new("JT9", "JT9", null, ReportKind.Digital),
        new("MSK144", "MSK144", null, ReportKind.Digital),
        new("OLIVIA", "OLIVIA", null, ReportKind.Cw),
        new("SSTV", "SSTV", null, ReportKind.Phone),
        // Digital voice: DMR, C4FM and FREEDV live under the DIGITALVOICE
        // MODE, told apart by SUBMODE; DSTAR is its own MODE.
        new("DMR", "DIGITALVOICE", "DMR", ReportKind.Phone),
        new("C4FM", "DIGITALVOICE", "C4FM", ReportKind.Phone),
        new("FREEDV", "DIGITALVOICE", "FREEDV", ReportKind.Phone),
        new("DSTAR", "DSTAR", null, ReportKind.Phone),
    ];

    /// <summary>
    /// The match ignores case. A display name that is not listed gives null.
    /// </summary>
    public static ModeEntry? Find(string display) =>
        Modes.FirstOrDefault(m => string.Equals(m.Display, display, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The submode wins when present, so SSB/USB shows as USB and DIGITALVOICE/DMR as DMR.
    /// </summary>
    public static string DisplayName(string mode, string? submode) =>
        string.IsNullOrEmpty(submode) ? mode : submode;

    // Any logged mode/submode pair -> the catalogue's canonical pair: a
    // submode typed as the whole mode ("FT4", "USB") maps back to its
    // MFSK/FT4, SSB/USB spelling. Unlisted modes are returned as given.
    public static (string Mode, string? Submode) Normalize(string? mode, string? submode)
    {
        // A null mode becomes an empty string.
        var m = (mode ?? "").Trim().ToUpperInvariant();
        var s = string.IsNullOrWhiteSpace(submode) ? null : submode.Trim().ToUpperInvariant();
        // A given submode passes through with the mode, both upper-cased and unchecked.
        if (s is null)
        {
            // Only entries that have a submode match, and Display names are upper-case. So ("usb",
            // null) gives ("SSB", "USB"), while ("FT8", null) stays as it is.
            var entry = Modes.FirstOrDefault(e => e.Display == m && e.Submode is not null);
            if (entry is not null) return (entry.Mode, entry.Submode);
        }
        return (m, s);
    }

    // HF sideband convention: below 10 MHz LSB, at and above USB; the
    // 5–5.5 MHz channels stay USB.
    public static string SidebandFor(long frequencyHz) =>
        frequencyHz is (> 0 and < 5_000_000) or (> 5_500_000 and < 10_000_000) ? "LSB" : "USB";
}
