namespace LogBook.Core.Awards;

/// <summary>The WPX prefix of a callsign: portable suffixes (/P, /M, /QRP...) drop out, a prefix given beside the home
/// callsign wins over it, a lone digit replaces the home call area, and otherwise the prefix is the letters and digits up
/// to and including the callsign's last digit. A prefix without a digit takes district zero.</summary>
public static class WpxPrefix
{
    private static readonly HashSet<string> Suffixes = new(StringComparer.OrdinalIgnoreCase)
        { "P", "M", "MM", "AM", "QRP", "A", "B", "J", "LH", "R", "T" };

    public static string? Of(string callsign)
    {
        if (string.IsNullOrWhiteSpace(callsign))
            return null;
        var parts = callsign.Trim().ToUpperInvariant().Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Where(p => !Suffixes.Contains(p)).ToList();
        if (parts.Count == 0)
            return null;
        // The longest part is the home call; the reference is the first other part left.
        var call = parts.OrderByDescending(p => p.Length).First();
        var reference = parts.FirstOrDefault(p => !ReferenceEquals(p, call));
        // "W1ABC/4" gives W1, stripped to W, plus 4: "W4".
        if (reference is { Length: 1 } r && char.IsDigit(r[0]))
        {
            var basic = Basic(call); // the lone digit replaces the home call area
            return basic is null ? null : basic.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9') + r;
        }
        if (reference is not null) // a prefix given beside the home callsign wins outright
        {
            // "F/G3ABC" gives "F0".
            if (!reference.Any(char.IsDigit))
                return reference + "0"; // district 0 of the prefix
            return Basic(reference) ?? reference;
        }
        return Basic(call);
    }

    /// <summary>
    /// The prefix runs up to the last digit, so "G3ABC" gives "G3". With no digit it is two letters
    /// plus 0 ("ABC" gives "AB0"). A lone leading digit keeps one more character ("2ABC" gives
    /// "2A").
    /// </summary>
    private static string? Basic(string call)
    {
        var last = -1;
        for (var i = 0; i < call.Length; i++)
            if (char.IsDigit(call[i]))
                last = i;
        if (last < 0)
            return call.Length >= 2 ? call[..2] + "0" : null;
        return last == 0 ? call.Length > 1 ? call[..2] : null : call[..(last + 1)];
    }
}
