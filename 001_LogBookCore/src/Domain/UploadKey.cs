namespace LogBook.Core.Domain;

// One canonical string per QSO: callsign, UTC minute, band, mode and
// submode, upper-cased and trimmed, so upload coverage is an exact set
// comparison.
public static class UploadKey
{
    /// <summary>
    /// A null submode still leaves the trailing bar, so every key has five fields. Seconds are
    /// dropped, so same-minute QSOs on one band and mode share a key.
    /// </summary>
    public static string Of(Qso q) =>
        $"{q.Callsign.Trim().ToUpperInvariant()}|{q.QsoStartUtc:yyyyMMddHHmm}|" +
        $"{q.Band.Trim().ToUpperInvariant()}|{q.Mode.Trim().ToUpperInvariant()}|" +
        $"{q.Submode?.Trim().ToUpperInvariant()}";

    // Human form for review lists: callsign, date, time, band and the
    // submode when present, otherwise the mode.
    public static string Describe(string key)
    {
        var parts = key.Split('|');
        // Text that is not a key of this shape comes back unchanged.
        if (parts.Length < 4 || parts[1].Length != 12) return key;
        string d = parts[1];
        // An empty fifth field falls back to the mode.
        var m = parts.Length > 4 && parts[4].Length > 0 ? parts[4] : parts[3];
        return $"{parts[0]} {d[..4]}-{d[4..6]}-{d[6..8]} {d[8..10]}:{d[10..]} {parts[2]} {m}";
    }
}
