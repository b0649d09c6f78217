/*
 * Builds a prefix database from cty.dat or cty.csv text, with three tables: exact-call rules,
 * prefix rules and entities keyed by DXCC number. ParseDat and ParseCsv split the text into entity
 * records and pass each to AddEntity, which creates the entity and turns every prefix token into a
 * rule with optional zone, continent and coordinate overrides. Lookup asks the attached ClubLogCty
 * for a time-covered exception first and otherwise uses LookupPrefix, which tries an exact match,
 * simplifies slashed suffixes and searches for the longest known prefix. A Club Log zone exception
 * replaces the CQ zone on either path.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace LogBook.Core.Dxcc;

/// <summary>
/// cty.dat / cty.csv prefix database: parses the entity and prefix lists and
/// resolves callsigns to entities, zones, continents and coordinates.
/// </summary>
public sealed partial class CtyDatabase
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private readonly Dictionary<string, PrefixRule> _exact = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, PrefixRule> _prefixes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<int, CtyEntity> _byDxcc = new();
    /// <summary>
    /// Length of the longest non-exact prefix, used to bound the longest-prefix search.
    /// </summary>
    private int _maxPrefixLength;

    public int EntityCount { get; private set; }
    public IReadOnlyCollection<CtyEntity> Entities => _byDxcc.Values;

    /// <summary>
    /// The ClubLog <c>cty.php</c> catalogue, when attached; <see cref="Lookup"/>
    /// applies its exceptions (time-limited zone/prefix overrides for
    /// multi-zone DXCCs and calls that don't match their entity's prefixes)
    /// over the raw cty.dat answer.
    /// </summary>
    public ClubLogCty? ClubLog { get; set; }

    /// <summary>Load a cty.dat (legacy 8-field) or cty.csv (self-describing) file.</summary>
    public static CtyDatabase Load(string path) =>
        Parse(File.ReadAllText(path), path.EndsWith(".csv", StringComparison.OrdinalIgnoreCase));

    /// <summary>Parse cty data from text.</summary>
    public static CtyDatabase Parse(string text, bool csv)
    {
        var db = new CtyDatabase();
        if (csv) db.ParseCsv(text);
        else db.ParseDat(text);
        return db;
    }

    /// <summary>
    /// Each record is a colon-separated header line followed by prefix text that may span several
    /// lines and ends at ';'. Fields 0 to 7 are name, CQ, ITU, continent, latitude, longitude, time
    /// offset and primary prefix. No DXCC number is passed, so .dat input leaves the DXCC table
    /// empty.
    /// </summary>
    private void ParseDat(string text)
    {
        int i = 0;
        while (i < text.Length)
        {
            int lineEnd = text.IndexOf('\n', i);
            // Text after the last newline is not read as a header.
            if (lineEnd < 0) break;
            string header = text[i..lineEnd].Trim();
            i = lineEnd + 1;
            if (header.Length == 0) continue;
            string[] f = header.Split(':');
            if (f.Length < 8) continue;
            int semi = text.IndexOf(';', i);
            if (semi < 0) break;
            string prefixes = text[i..semi];
            i = semi + 1;
            AddEntity(f[7].Trim(), f[0].Trim(), null, f[3].Trim(),
                      f[1], f[2], f[4], f[5], f[6], prefixes);
        }
    }

    private void ParseCsv(string text)
    {
        foreach (string line in text.Split('\n'))
        {
            string row = line.Trim();
            if (row.Length == 0) continue;
            // The split is capped at 10 so the prefix list stays in one field. Its space-separated
            // tokens are turned into commas and its trailing ';' removed. Fields 3 to 8 are
            // continent, CQ, ITU, latitude, longitude and time offset.
            string[] f = row.Split(',', 10);
            if (f.Length < 10) continue;
            string primary = f[0].Trim();
            string name = f[1].Trim();
            int? dxcc = int.TryParse(f[2], out int d) ? d : null;
            AddEntity(primary, name, dxcc, f[3].Trim(), f[4], f[5], f[6], f[7], f[8],
                      f[9].TrimEnd(';').Replace(' ', ','));
        }
    }

    private void AddEntity(string primary, string name, int? dxcc, string cont,
        string cq, string itu, string lat, string lon, string tz, string prefixList)
    {
        if (primary.StartsWith('*')) return;   // deleted entity
        // A malformed number makes Parse throw and aborts the whole load. Longitudes are stored
        // with the file's sign flipped, both here and for per-prefix overrides.
        var entity = new CtyEntity(name, primary, dxcc, cont,
            int.Parse(cq.Trim(), Inv), int.Parse(itu.Trim(), Inv),
            double.Parse(lat.Trim(), Inv), -double.Parse(lon.Trim(), Inv),
            double.Parse(tz.Trim(), Inv));
        // The first entity with a given DXCC number is kept. EntityCount still counts every
        // non-deleted record, including those without a number or with a duplicate one.
        if (dxcc is int id) _byDxcc.TryAdd(id, entity);
        ++EntityCount;

        foreach (string raw in prefixList.Split(new[] { ',', '\r', '\n', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Tokens that do not match are skipped. For example, "=K1ABC(5)[8]" gives an exact
            // rule for K1ABC with CQ 5 and ITU 8.
            Match m = TokenRegex().Match(raw.Trim());
            if (!m.Success) continue;
            bool exact = m.Groups["eq"].Success;
            string p = m.Groups["p"].Value.ToUpperInvariant();
            double? lla = null, llo = null;
            if (m.Groups["ll"].Success)
            {
                string[] ll = m.Groups["ll"].Value.Split('/');
                lla = double.Parse(ll[0], Inv);
                llo = -double.Parse(ll[1], Inv);
            }
            var rule = new PrefixRule(entity,
                m.Groups["cq"].Success ? int.Parse(m.Groups["cq"].Value, Inv) : null,
                m.Groups["itu"].Success ? int.Parse(m.Groups["itu"].Value, Inv) : null,
                m.Groups["cont"].Success ? m.Groups["cont"].Value : null,
                lla, llo);
            // A later rule for the same key replaces an earlier one, even across entities. Only
            // non-exact prefixes raise the search bound, because exact rules are looked up by the
            // whole call.
            if (exact) _exact[p] = rule;
            else
            {
                _prefixes[p] = rule;
                _maxPrefixLength = Math.Max(_maxPrefixLength, p.Length);
            }
        }
    }

    /// <summary>
    /// The overrides may appear in any order after the prefix; if one repeats, .NET keeps the last
    /// capture. A ~...~ time offset is matched but not stored.
    /// </summary>
    [GeneratedRegex(@"^(?<eq>=)?(?<p>[A-Za-z0-9/]+)(?:\((?<cq>\d+)\)|\[(?<itu>\d+)\]|<(?<ll>[-\d.]+/[-\d.]+)>|\{(?<cont>[A-Z]{2})\}|~(?<tz>[-\d.]+)~)*$")]
    private static partial Regex TokenRegex();

    /// <summary>
    /// Resolve a callsign against cty.dat's prefix rules — exact match, longest
    /// known prefix, arbitrary trailing /P, /M, /QRP digits or /other
    /// suffixes — then apply the time-limited ClubLog exceptions when a
    /// catalogue is attached.
    /// </summary>
    public CtyMatch? Lookup(string? callsign, DateTime? whenUtc = null)
    {
        string call = (callsign ?? "").Trim().ToUpperInvariant();
        if (call.Length == 0) return null;
        var when = whenUtc ?? DateTime.UtcNow;

        // Exceptions are checked before cty.dat, so they take precedence even over an exact-call
        // rule.
        var exc = ClubLog?.FindException(call, when);
        if (exc is not null)
        {
            // Prefer the cty.dat entity for the exception's DXCC, then one with
            // the same name; synthesise one from the catalogue otherwise.
            var entity = _byDxcc.GetValueOrDefault(exc.Adif)
                ?? _prefixes.Values.Concat(_exact.Values).Select(r => r.Entity).FirstOrDefault(e => e.Name.Equals(exc.Entity, StringComparison.OrdinalIgnoreCase))
                ?? FromClubLog(exc);
            int cq = exc.CqZone ?? entity.CqZone;
            // The ITU zone always comes from the entity, because exceptions carry none.
            int itu = entity.ItuZone;
            string cont = exc.Continent ?? entity.Continent;
            double lat = exc.Latitude ?? entity.Latitude;
            double lon = exc.Longitude ?? entity.Longitude;
            // ClubLog is non-null here because exc can only be found through it; a zone exception
            // still outranks the exception's own CQ zone.
            return new CtyMatch(entity, ClubLog!.ZoneException(call, when) ?? cq, itu, cont, lat, lon);
        }

        var match = LookupPrefix(call);
        // The zone override is applied only when the prefix lookup found something.
        if (match is not null && ClubLog?.ZoneException(call, when) is { } z)
            match = match with { CqZone = z };
        return match;
    }

    /// <summary>True when ClubLog flags the call as an invalid operation.</summary>
    public bool IsInvalidOperation(string? callsign, DateTime? whenUtc = null) =>
        ClubLog is not null && !string.IsNullOrWhiteSpace(callsign)
            && ClubLog.IsInvalidOperation(callsign!, whenUtc ?? DateTime.UtcNow);

    /// <summary>
    /// Builds an entity for a DXCC number unknown to cty.dat. Exception fields win over the Club
    /// Log entity record, the name is title-cased, missing values become "" or 0, and the ITU zone
    /// and time offset are always 0.
    /// </summary>
    private CtyEntity FromClubLog(ClubLogException exc)
    {
        var entity = ClubLog?.Entities.GetValueOrDefault(exc.Adif);
        return new CtyEntity(
            Inv.TextInfo.ToTitleCase(
                (entity?.Name ?? exc.Entity).ToLowerInvariant()),
            entity?.Prefix ?? exc.Call,
            exc.Adif,
            exc.Continent ?? entity?.Continent ?? "",
            exc.CqZone ?? entity?.CqZone ?? 0, 0,
            exc.Latitude ?? entity?.Latitude ?? 0,
            exc.Longitude ?? entity?.Longitude ?? 0, 0);
    }

    private CtyMatch? LookupPrefix(string callsign)
    {
        string call = (callsign ?? "").Trim().ToUpperInvariant();
        if (call.Length == 0) return null;

        // The whole call, suffix included, is tried as an exact call first.
        if (_exact.TryGetValue(call, out var rule)) return ToMatch(rule);

        // A suffix of /P, /M or /QRP cannot repoint the call at another entity.
        var parts = call.Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (parts.Count == 0) return null;
        // Maritime and aeronautical mobile calls resolve to no entity.
        if (parts.Count > 1 && parts.Skip(1).Any(p => p == "MM" || p == "AM")) return null;
        // Only parts after the first are dropped; this list is wider than the one Club Log
        // Candidates strips.
        parts = parts.Where((p, i) => i == 0 || !IgnoredSuffixes.Contains(p)).ToList();

        string search;
        if (parts.Count == 1)
        {
            search = parts[0];
        }
        else if (parts.Count >= 2 && parts[^1].Length == 1 && char.IsDigit(parts[^1][0]))
        {
            // Arbitrary trailing district digit: DX0AA/5
            string prefix = parts[0];
            // For "W1AW/4" the prefix is cut before its first digit after position 0, giving "W"
            // plus "4" = "W4". With no such digit the whole first part gets the digit appended.
            int li = prefix.IndexOfAny("0123456789".ToCharArray(), 1);
            search = (li > 0 ? prefix[..li] : prefix) + parts[^1];
        }
        else
        {
            // The shorter of the first two parts is taken as the prefix, and the first wins a tie:
            // "EA8/DL1ABC" and "DL1ABC/EA8" both search "EA8". Any further parts are ignored.
            search = parts[0].Length <= parts[1].Length ? parts[0] : parts[1];
            if (_exact.TryGetValue(search, out rule)) return ToMatch(rule);
        }

        // Searching from the longest length down returns the most specific rule. For "DL1ABC" with
        // rules "DL" and "DL1", "DL1" matches before "DL" is reached.
        for (int len = Math.Min(search.Length, _maxPrefixLength); len > 0; len--)
        {
            if (_prefixes.TryGetValue(search[..len], out rule)) return ToMatch(rule);
        }
        return null;
    }

    private static CtyMatch ToMatch(PrefixRule r)
    {
        var e = r.Entity;
        // A per-prefix override wins over the entity's value for each field.
        return new CtyMatch(e,
            r.Cq ?? e.CqZone, r.Itu ?? e.ItuZone,
            r.Cont ?? e.Continent, r.Lat ?? e.Latitude, r.Lon ?? e.Longitude);
    }

    private static readonly HashSet<string> IgnoredSuffixes = new(StringComparer.OrdinalIgnoreCase)
    { "P", "M", "QRP", "QRPP", "A", "B", "LH", "R", "T", "J", "Z" };

    private sealed record PrefixRule(CtyEntity Entity, int? Cq, int? Itu,
        string? Cont, double? Lat, double? Lon);
}
