using System.Net;
using System.Text.RegularExpressions;
using LogBook.Core.Validation;

namespace LogBook.Core.Resources;

/// <summary>A club membership list: callsign to club number. Text output is one call TAB number line per member.</summary>
public sealed partial class ClubRoster
{
    private readonly Dictionary<string, string> _members = new(StringComparer.OrdinalIgnoreCase);

    public ClubRoster(string club) => Club = club;

    public string Club { get; }
    public int Count => _members.Count;

    /// <summary>
    /// Parse text (web page html, tsv, csv or one call per line) by picking `callColumn` and
    /// `numberColumn` (1-based). With both 0 a line yields the first callsign-like cell plus the
    /// first cell that looks like a number.
    /// </summary>
    public static ClubRoster Parse(string club, string text, int callColumn = 0, int numberColumn = 0)
    {
        var roster = new ClubRoster(club);
        if (LooksLikeHtml(text))
            text = HtmlToRows(text);
        foreach (var raw in text.Split('\n'))
        {
            // Trim also removes the '\r' of CRLF lines. The BOM is not whitespace, so it is
            // stripped separately.
            var line = raw.Trim().TrimStart('\uFEFF');
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            var cells = SplitCells(line);
            string? call = null;
            if (callColumn > 0)
            {
                if (cells.Count >= callColumn)
                    call = CleanCall(cells[callColumn - 1]);
            }
            else
            {
                // With no call column, the first cell that passes CallsignValidator is used.
                call = cells.Select(CleanCall).FirstOrDefault(c => c is not null);
            }
            if (call is null)
                continue;
            var number = "";
            if (numberColumn > 0)
            {
                if (cells.Count >= numberColumn)
                    number = cells[numberColumn - 1].Trim();
            }
            else if (numberColumn == 0)
            {
                // Takes the first cell such as "123", "#45" or "678A". A negative numberColumn
                // leaves the number empty.
                number = cells.Select(c => c.Trim()).FirstOrDefault(c => NumberRegex().IsMatch(c)) ?? "";
            }
            // Keys ignore case, and the first line for a call wins; later duplicates are ignored.
            roster._members.TryAdd(call, number);
        }
        return roster;
    }

    /// <summary>Club number for a callsign (or its home call when worked /P /M), null if not a member.</summary>
    public string? Member(string callsign)
    {
        // The full call is tried before the home call.
        foreach (var candidate in CallVariants.Of(callsign))
            if (_members.TryGetValue(candidate, out var number))
                return number;
        return null;
    }

    /// <summary>Text dump, one "call <TAB> number" line per member.</summary>
    public string ToText() => string.Join('\n', _members.Select(kv => kv.Key + "\t" + kv.Value));

    private static List<string> SplitCells(string line)
    {
        // The separator is chosen per line by priority: tab, '|', ';', ',', then space. A line
        // containing a tab splits only on tabs, even if it also has commas.
        var sep = line.Contains('\t') ? '\t' : line.Contains('|') ? '|' : line.Contains(';') ? ';' : line.Contains(',') ? ',' : ' ';
        return [.. line.Split(sep).Select(c => c.Trim().Trim('"'))];
    }

    private static string? CleanCall(string cell)
    {
        var c = cell.Trim().Trim('"').ToUpperInvariant();
        return CallsignValidator.IsValid(c) ? c : null;
    }

    private static bool LooksLikeHtml(string text) =>
        text.Contains("<tr", StringComparison.OrdinalIgnoreCase) || text.Contains("<html", StringComparison.OrdinalIgnoreCase);

    /// <summary>Crude html-to-rows conversion: row ends become newlines, cells become tabs, tags are dropped.</summary>
    private static string HtmlToRows(string html)
    {
        // Script and style blocks are removed first so their text does not turn into cells once
        // tags are stripped.
        html = ScriptRegex().Replace(html, " ");
        html = RowEndRegex().Replace(html, "\n");
        html = CellEndRegex().Replace(html, "\t");
        html = BreakRegex().Replace(html, "\n");
        html = TagRegex().Replace(html, "");
        // Entities are decoded last, so a decoded '<' is not removed as a tag.
        return WebUtility.HtmlDecode(html);
    }

    [GeneratedRegex(@"^#?\d{1,6}[A-Z]?$")]
    private static partial Regex NumberRegex();

    [GeneratedRegex(@"<(script|style)[^>]*>.*?</\1>", RegexOptions.Singleline | RegexOptions.IgnoreCase)]
    private static partial Regex ScriptRegex();

    [GeneratedRegex(@"</tr\s*>", RegexOptions.IgnoreCase)]
    private static partial Regex RowEndRegex();

    [GeneratedRegex(@"</t[dh]\s*>", RegexOptions.IgnoreCase)]
    private static partial Regex CellEndRegex();

    [GeneratedRegex(@"<br\s*/?>|</p\s*>|</li\s*>|</div\s*>", RegexOptions.IgnoreCase)]
    private static partial Regex BreakRegex();

    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex TagRegex();
}
