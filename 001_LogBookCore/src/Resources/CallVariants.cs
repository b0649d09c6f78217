namespace LogBook.Core.Resources;

/// <summary>Callsign variants for lookups of reference data: full call plus home call for /P /M suffixes.</summary>
public static class CallVariants
{
    /// <summary>The callsign and, for /P /M suffixed calls, the home call a user database would list it under.</summary>
    public static IEnumerable<string> Of(string callsign)
    {
        // Null or blank input yields no variants.
        var call = (callsign ?? "").Trim().ToUpperInvariant();
        if (call.Length == 0)
            yield break;
        yield return call;
        if (!call.Contains('/'))
            yield break;
        // The home call is the longest part with both letters and digits. For example, "IK2ABC/P"
        // and "F/IK2ABC" both give "IK2ABC". On equal lengths the earlier part wins.
        var home = call.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Where(p => p.Any(char.IsDigit) && p.Any(char.IsLetter))
            .OrderByDescending(p => p.Length)
            .FirstOrDefault();
        if (home is not null && home != call)
            yield return home;
    }
}
