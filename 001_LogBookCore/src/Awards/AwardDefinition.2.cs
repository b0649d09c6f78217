using LogBook.Core.Domain;
using LogBook.Core.Stats;

namespace LogBook.Core.Awards;

/// <summary>One award: how a logged QSO maps to a key (a zone number, a country, a club-qualified reference), against
/// which universe of keys it counts, and what to show next to it. A Key of null means that QSO carries nothing the award
/// counts; All null means the universe is discovered from the log itself (IOTA references, Maidenhead squares).</summary>
public sealed record AwardDefinition
{
    /// <summary>
    /// Compute sorts rows by country label only when Id is exactly "DXCC". Any other Id not marked
    /// SortNumeric sorts by key, ordinal.
    /// </summary>
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    /// <summary>Key into strings.json for how the award works.</summary>
    public string DescriptionKey { get; init; } = "";
    /// <summary>Goal for the progress bar: 100 DXCC entities, 40 CQ zones, 6 continents, 300 WPX prefixes... Null for
    /// open-ended awards (club ladders) that have no fixed target.</summary>
    public int? Target { get; init; }
    /// <summary>
    /// Keys that parse as integers sort numerically, so "2" comes before "10". Other keys follow,
    /// ordered by ordinal key. This takes precedence over the DXCC label ordering.
    /// </summary>
    public bool SortNumeric { get; init; }
    /// <summary>Which key one QSO maps to; null for a QSO that carries nothing this award counts.</summary>
    public System.Func<AwardQso, string?>? Key { get; init; }
    /// <summary>Alternative to Key for one QSO carrying several - IOTA, SOTA and POTA all parse a comma-separated list.</summary>
    public System.Func<AwardQso, IEnumerable<string>>? Keys { get; init; }
    /// <summary>Display label for a key; when it is missing or empty, the row names the QSOs logged under that key.</summary>
    public System.Func<string, string>? Label { get; init; }
    /// <summary>Null for open-ended awards.</summary>
    public IReadOnlyList<string>? All { get; init; }
    /// <summary>What the report table names as an example of one key: the logged callsign. Null where naming the station
    /// back adds nothing.</summary>
    public System.Func<AwardQso, string?>? QsoLabel { get; init; }
    /// <summary>Whether the award's target counts references worked rather than references confirmed.</summary>
    public bool TargetCountsWorked { get; init; }
}
