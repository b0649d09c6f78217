using System.Globalization;

namespace LogBook.Core.Resources;

/// <summary>
/// ARRL Logbook of the World members with their most recent upload. Load the published csv
/// (https://lotw.arrl.org/lotw-user-activity.csv — "call,yyyy-MM-dd,HH:mm:ss" rows) with
/// <see cref="Parse(TextReader)"/>.
/// </summary>
public sealed class LotwUsers
{
    public const string Url = "https://lotw.arrl.org/lotw-user-activity.csv";

    private readonly Dictionary<string, System.DateTime> _last = new(StringComparer.OrdinalIgnoreCase);

    public int Count => _last.Count;

    /// <summary>Parse a lotw-user-activity style stream (rows "call,date,time").</summary>
    public static LotwUsers Parse(TextReader reader)
    {
        var users = new LotwUsers();
        while (reader.ReadLine() is { } line)
        {
            var cells = line.Split(',');
            if (cells.Length < 2)
                continue;
            var call = cells[0].Trim().ToUpperInvariant();
            // Cells shorter than three characters are not taken as callsigns.
            if (call.Length < 3)
                continue;
            // AssumeUniversal with AdjustToUniversal gives a UTC DateTime without shifting the
            // date. A header or malformed row fails here and is skipped.
            if (!DateTime.TryParseExact(cells[1].Trim(), "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var when))
                continue;
            // The time is optional; if it is missing or unparsable, the upload counts as midnight
            // UTC.
            if (cells.Length > 2 && TimeSpan.TryParse(cells[2].Trim(), CultureInfo.InvariantCulture, out var time))
                when += time;
            // The latest upload is kept when a call appears more than once, whatever the row
            // order.
            if (users._last.TryGetValue(call, out var seen) && when <= seen)
                continue;
            users._last[call] = when;
        }
        return users;
    }

    /// <summary>Convenience for tests and cached copies.</summary>
    public static LotwUsers Parse(string text) => Parse(new StringReader(text));

    /// <summary>Most recent LoTW upload by the callsign (or its home call for /P /M), UTC, null if none.</summary>
    public DateTime? LastUpload(string callsign)
    {
        foreach (var candidate in CallVariants.Of(callsign))
            if (_last.TryGetValue(candidate, out var when))
                return when;
        return null;
    }
}
