namespace LogBook.Core.Awards;

/// <summary>Normalisation of the park, summit and island reference shapes a log carries.</summary>
public static class Reference
{
    /// <summary>A reference as logged, uppercased and with no blanks inside it.</summary>
    public static string Plain(string r) => new string(r.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();

    /// <summary>POTA references sometimes log with a callsign appended after '@'. The suffix is the operator at the site,
    /// not part of the park, so the award keys on the bare reference.</summary>
    public static string Pota(string r) { var p = Plain(r); var at = p.IndexOf('@'); return at > 0 ? p[..at] : p; }

    /// <summary>IOTA references normalise to the programme's AF-123 shape, with or without the dash as logged; anything
    /// else keys as logged.</summary>
    public static string Iota(string r)
    {
        // Dashes come out before the shape test, so "AF123", "AF-123" and "af 123" all qualify.
        var p = Plain(r).Replace("-", "");
        // Two letters, then one to three digits padded to three: "EU5" becomes "EU-005".
        if (p.Length is >= 3 and <= 5 && char.IsLetter(p[0]) && char.IsLetter(p[1]) && p[2..].All(char.IsDigit))
            return $"{p[..2]}-{int.Parse(p[2..]):000}";
        return Plain(r);
    }
}
