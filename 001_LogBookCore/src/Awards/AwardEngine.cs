using LogBook.Core.Domain;
using LogBook.Core.Dxcc;
using LogBook.Core.Stats;

namespace LogBook.Core.Awards;

/// <summary>Maps a logged QSO to the key an award counts it under, computes an award's state over a log, and the fixed
/// set of awards the app reports.</summary>
public static class AwardEngine
{
    /// <summary>Canonical band keys, low to high - the columns of an award matrix.</summary>
    public static IReadOnlyList<string> Bands => WorkedStats.GridBands;

    /// <summary>The band-track class a logged mode counts as (DIGITAL, CW or PH) - the same split WorkedStats uses to lay
    /// cells out. Used by the report's per-mode-class filter.</summary>
    public static AwardModeClass ClassOf(string adifMode) => WorkedStats.ModeClass(adifMode) switch
    {
        "CW" => AwardModeClass.Cw,
        "PH" => AwardModeClass.Phone,
        _ => AwardModeClass.Digital,
    };

    /// <summary>One award computed over one log. Rows follow the award's canonical order, including keys not yet worked.
    /// The worked and confirmed counts are distinct keys, as the award requires - a key worked on five bands counts once.</summary>
    public static AwardResult Compute(AwardDefinition award, IEnumerable<AwardQso> qsos, AwardFilter filter)
    {
        // Band lookup ignores case. A QSO on a band outside Bands still raises the key's overall
        // state and count, but fills no band cell.
        var bandIndex = Bands.Select((b, i) => (b, i)).ToDictionary(x => x.b, x => x.i, StringComparer.OrdinalIgnoreCase);
        var cells = new Dictionary<string, (WorkedState State, WorkedState[] Bands, int Count)>(StringComparer.OrdinalIgnoreCase);
        // Each key's distinct QSO labels, in the order they were logged - a row without a label of its own names them instead.
        var names = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var q in qsos)
        {
            // Filters apply before keying, so a skipped QSO adds no state, count or label.
            if (filter.ModeClass != AwardModeClass.Mixed && (q.Mode is null || ClassOf(q.Mode) != filter.ModeClass))
                continue;
            // PropMode is matched to "SAT" ignoring case, so satellite contacts count only when
            // the filter includes them.
            if (!filter.IncludeSatellite && string.Equals(q.PropMode, "SAT", StringComparison.OrdinalIgnoreCase))
                continue;
            // When Keys is set it decides alone, even if it yields nothing. Key is used only
            // without it, and with neither the QSO counts nowhere.
            var keys = award.Keys?.Invoke(q)
                       ?? (award.Key?.Invoke(q) is { } one ? new[] { one } : Array.Empty<string>());
            // Blank keys drop out and the rest are trimmed and uppercased, so "eu-005" and
            // "EU-005" share a row. Distinct stops one QSO naming a reference twice from counting
            // twice.
            foreach (var key in keys.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim().ToUpperInvariant()).Distinct())
            {
                if (!cells.TryGetValue(key, out var c))
                    c = (WorkedState.NotWorked, new WorkedState[Bands.Count], 0);
                // A QSO is confirmed if any of its confirmation sources is one the filter accepts.
                var state = q.Confirmed.Any(filter.ValidConfirmations.Contains) ? WorkedState.Confirmed : WorkedState.Worked;
                // States only rise (NotWorked < Worked < Confirmed), so a later unconfirmed QSO
                // never demotes a confirmed key or band.
                if (state > c.State)
                    c.State = state;
                if (bandIndex.TryGetValue(q.Band, out var i) && state > c.Bands[i])
                    c.Bands[i] = state;
                // The tuple is a copy, so it is stored back; the band array is shared and already
                // updated. Count is the number of QSOs under the key after filtering.
                cells[key] = (c.State, c.Bands, c.Count + 1);
                if (award.QsoLabel?.Invoke(q) is { Length: > 0 } label)
                {
                    if (!names.TryGetValue(key, out var l))
                        names[key] = l = new List<string>();
                    // Labels are deduplicated ignoring case, keeping the first spelling logged.
                    if (!l.Contains(label, StringComparer.OrdinalIgnoreCase))
                        l.Add(label);
                }
            }
        }

        string NameOf(string k)
        {
            var name = award.Label?.Invoke(k) ?? "";
            if (name.Length > 0 || !names.TryGetValue(k, out var l))
                return name;
            // Only the first three names show, so five give "A, B, C (+2)".
            return l.Count > 3 ? string.Join(", ", l.Take(3)) + $" (+{l.Count - 3})" : string.Join(", ", l);
        }

        var all = award.All;
        // Universe keys come first, in their given order. Keys the log touches outside it, such as
        // a DXCC number missing from the country data, follow so their QSOs still show.
        var keySet = all is null ? cells.Keys : all.Concat(cells.Keys.Where(k => !all.Contains(k, StringComparer.OrdinalIgnoreCase)));
        IEnumerable<AwardRow> rows = keySet.Distinct(StringComparer.OrdinalIgnoreCase).Select(k =>
            cells.TryGetValue(k, out var c)
                ? new AwardRow(k, NameOf(k), c.State, c.Bands, c.Count)
                : new AwardRow(k, NameOf(k), WorkedState.NotWorked, new WorkedState[Bands.Count], 0));
        // Keys that don't parse sort after every number. For DXCC, an entity with no known name
        // has an empty label and sorts first.
        rows = award.SortNumeric
            ? rows.OrderBy(r => int.TryParse(r.Key, out var n) ? n : int.MaxValue).ThenBy(r => r.Key)
            : award.Id == AwardKind.Dxcc  // alphabetical by country
                ? rows.OrderBy(r => r.Label, StringComparer.CurrentCultureIgnoreCase)
                : rows.OrderBy(r => r.Key, StringComparer.Ordinal);

        var list = rows.ToList();
        var perBand = Enumerable.Range(0, Bands.Count)
            .Select(i => (Worked: list.Count(r => r.Bands[i] != WorkedState.NotWorked),
                          Confirmed: list.Count(r => r.Bands[i] == WorkedState.Confirmed)))
            .ToList();
        // Totals cover every row, so keys outside the universe can push worked past it. Universe
        // is null for open-ended awards.
        return new AwardResult(award, list,
            Worked: list.Count(r => r.State != WorkedState.NotWorked),
            Confirmed: list.Count(r => r.State == WorkedState.Confirmed),
            Total: award.All?.Count,
            perBand);
    }

    /// <summary>The awards this app reports, in report order. Country names come from the Club Log or cty.dat data when
    /// they are loaded.</summary>
    public static IReadOnlyList<AwardDefinition> Standard(CtyDatabase? cty)
    {
        // Club Log's current (not deleted) entities when loaded, else cty.dat's entities; with neither, the report lists
        // the keys the log touches.
        var countries = cty?.ClubLog?.Entities.Values.Where(e => !e.Deleted).ToDictionary(e => e.Adif.ToString(), e => e.Name)
                        ?? cty?.Entities.Where(e => e.Dxcc is > 0).ToDictionary(e => e.Dxcc!.Value.ToString(), e => e.Name)
                        ?? new Dictionary<string, string>();
        // Report order follows this array. Key functions need not normalise case, since Compute
        // trims and uppercases every key: grid "jn45ab" keys as "JN45".
        return new AwardDefinition[]
        {
            new()
            {
                // With no country data, All is null, so only the entities the log touches appear,
                // each with an empty label.
                Id = AwardKind.Dxcc, Name = "DXCC", DescriptionKey = "award.dxcc", Target = 100,
                // Keyed by the DXCC entity number.
                Key = q => q.Dxcc is > 0 ? q.Dxcc.Value.ToString() : null,
                Label = k => countries.TryGetValue(k, out var name)
                    ? (name.Any(char.IsLower) ? name : TitleCase(name)) // names given in capitals get title case
                    : "",
                All = countries.Count > 0 ? countries.Keys.ToList() : null,
            },
            new()
            {
                Id = "WAZ", Name = "WAZ", DescriptionKey = "award.waz", Target = 40, SortNumeric = true,
                Key = q => q.CqZone is >= 1 and <= 40 ? q.CqZone.Value.ToString() : null,
                All = Enumerable.Range(1, 40).Select(i => i.ToString()).ToList(),
                Label = k => "CQ zone " + k,
            },
            new()
            {
                // Keyed by the two-letter state abbreviation, and only for a US DXCC entity.
                Id = "WAS", Name = "WAS", DescriptionKey = "award.was", Target = 50,
                Key = q => q.Dxcc is int d && AwardData.UsDxcc.Contains(d) && q.State is { } s && AwardData.UsStates.ContainsKey(s.Trim())
                    ? s.Trim()
                    : null,
                All = AwardData.UsStates.Keys.ToList(),
                Label = k => AwardData.UsStates.GetValueOrDefault(k, ""),
            },
            new()
            {
                Id = "WAC", Name = "WAC", DescriptionKey = "award.wac", Target = 6,
                Key = q => q.Continent is { } c && AwardData.Continents.ContainsKey(c.Trim()) ? c.Trim() : null,
                All = AwardData.Continents.Keys.ToList(),
                Label = k => AwardData.Continents.GetValueOrDefault(k, ""),
            },
            new()
            {
                // One bucket per Italian province, only for an Italian DXCC entity. State is the logged province code
                // (MI, BA, RM); the report names them.
                Id = "WAIP", Name = "WAIP", DescriptionKey = "award.waip", Target = 107,
                Key = q => q.Dxcc is int d && AwardData.ItalyDxcc.Contains(d) && q.State is { } s && AwardData.ItalianProvinces.ContainsKey(s.Trim())
                    ? s.Trim()
                    : null,
                All = AwardData.ItalianProvinces.Keys.ToList(),
                Label = k => AwardData.ItalianProvinces.GetValueOrDefault(k, ""),
            },
            new() { Id = "WPX", Name = "WPX", DescriptionKey = "award.wpx", Target = 300, Key = q => WpxPrefix.Of(q.Callsign) },
            new()
            {
                Id = "IOTA", Name = "IOTA", DescriptionKey = "award.iota", Target = 100,
                Keys = q => q.Iota.Select(Reference.Iota), QsoLabel = q => q.Callsign,
            },
            new()
            {
                Id = "SOTA", Name = "SOTA", DescriptionKey = "award.sota", TargetCountsWorked = true, Target = 100,
                Keys = q => (q.Sota ?? Array.Empty<string>()).Select(Reference.Plain), QsoLabel = q => q.Callsign,
            },
            new()
            {
                Id = "POTA", Name = "POTA", DescriptionKey = "award.pota", TargetCountsWorked = true, Target = 10,
                Keys = q => (q.Pota ?? Array.Empty<string>()).Select(Reference.Pota), QsoLabel = q => q.Callsign,
            },
            new()
            {
                Id = "WWFF", Name = "WWFF", DescriptionKey = "award.wwff", TargetCountsWorked = true, Target = 44,
                Keys = q => (q.Wwff ?? Array.Empty<string>()).Select(Reference.Plain), QsoLabel = q => q.Callsign,
            },
            new()
            {
                Id = "GRID", Name = "Locatori", DescriptionKey = "award.grid", Target = 100,
                Key = q => q.Grid is { Length: >= 4 } g && char.IsLetter(g[0]) && char.IsLetter(g[1]) && char.IsDigit(g[2]) && char.IsDigit(g[3])
                    ? g[..4]
                    : null,
            },
        };
    }

    /// <summary>Title case for the names Club Log and cty.dat give in capitals ("EAST MALAYSIA" -> "East Malaysia"), so
    /// they read like the rest of the log.</summary>
    internal static string TitleCase(string s) => System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s.ToLowerInvariant());
}
