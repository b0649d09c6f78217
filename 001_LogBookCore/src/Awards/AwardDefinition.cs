using LogBook.Core.Domain;
using LogBook.Core.Stats;

namespace LogBook.Core.Awards;

/// <summary>One award: how a logged QSO maps to a key (a zone number, a country, a club-qualified reference), against
/// which universe of keys it counts, and what to show next to it. A Key of null means that QSO carries nothing the award
/// counts; All null means the universe is discovered from the log itself (IOTA references, Maidenhead squares).
/// One leaderboard dimension (e.g. "DXCC", "States", "Power pole split").
///
/// The cell key is something the view can compare against the user's
/// goal list — e.g. uppercase state code, ITU zone number padded to
/// 2 dig, IOTA ref. This is intentionally plain strings so the UI
/// player doesn't need typed domain models; for things that do have
/// a rich model (DXCC currently) the All list is empty and the
/// status resolver dispatches on AwardId.
///
/// Targets:
/// Some leaderboards have a meaningful "goal" — e.g. DXCC count should
/// be measured against ~340 active entities even though the personal
/// list only has 180. <see cref="Target"/> + <see cref="TargetCountsWorked"/>
/// let the response surface e.g. "180 / 340" for DXCC and
/// "17 / 79" for IOTA. A null Target means "no leaderboard target"
/// — typically a "you work them, you win" award like SOTA.
/// </summary>
public sealed record AwardDefinition
{
    /// <summary>
    /// Id, Name and DescriptionKey are required, so every initializer must set them or compilation
    /// fails. The other members fall back to defaults: Key, Keys, Label, QsoLabel, All and Target
    /// stay null, and both flags are false. A definition that sets only these three members
    /// therefore produces no cells and no target.
    /// Record equality compares the delegate members as well as Id, so two definitions that share
    /// an Id can still compare unequal when their Key, Keys or Label delegates differ.
    /// Compute sorts rows by country label only when Id is exactly "DXCC". Any other Id not marked
    /// SortNumeric sorts by key, ordinal.
    /// </summary>
    public required string Id             { get; init; }
    public required string Name           { get; init; }
    /// <summary>Resource-key-ish hint the UI translates to help text. Stays a literal
    /// for now to keep Core dependency-free of UI resources.
    /// Key into strings.json for how the award works.</summary>
    public required string DescriptionKey { get; init; }

    /// <summary>Cell-key extractor for single-cell awards (DXCC).
    /// Which key one QSO maps to; null for a QSO that carries nothing this award counts.</summary>
    public System.Func<AwardQso, string?>? Key { get; init; }

    /// <summary>Multi-cell extractor for list-valued awards (IOTA, SOTA refs).
    /// When non-null, a single QSO contributes one cell per returned key —
    /// supports QSOs that hit multiple references at once. Mutually
    /// exclusive with <see cref="Key"/> in practice.
    /// Alternative to Key for one QSO carrying several - IOTA, SOTA and POTA all parse a comma-separated list.</summary>
    public System.Func<AwardQso, IEnumerable<string>>? Keys { get; init; }

    /// <summary>Optional human label derived from a QSO.
    /// What the report table names as an example of one key: the logged callsign. Null where naming the station
    /// back adds nothing.</summary>
    public System.Func<AwardQso, string?>? QsoLabel { get; init; }

    /// <summary>Human label for a cell key, used by the goal-list panel. Null by
    /// default — the status resolver builds friendlier
    /// names where it can (state full names, zone numbers, etc.).
    ///
    /// Returns "" (not null) when no readable label exists for the key —
    /// the UI falls back to showing the bare code in that case.
    /// Display label for a key; when it is missing or empty, the row names the QSOs logged under that key.</summary>
    public System.Func<string, string>? Label { get; init; }

    /// <summary>Every possible cell key in the award, ordered by the caller's
    /// preference. Used to fill out the goal-status map so untouched
    /// cells still appear (rendered "To work" by default).
    /// Null for open-ended awards.</summary>
    public IReadOnlyList<string>? All { get; init; }

    /// <summary>Customary "this counts as a complete award" number.
    /// 340 for DXCC, 79 for IOTA, 50 for WAS, 100 for SOTA, etc.
    /// Null = no target (don't render the "n / Target" indicator).
    /// Goal for the progress bar: 100 DXCC entities, 40 CQ zones, 6 continents, 300 WPX prefixes... Null for
    /// open-ended awards (club ladders) that have no fixed target.</summary>
    public int? Target { get; init; }

    /// <summary>True when the user should be measured against the full
    /// catalog (DXCC) rather than only their <see cref="All"/> list.
    /// False for awards where the catalog equals the working set
    /// (IOTA, SOTA, WWFF, POTA — there's no "extra" pool the user
    /// can't possibly hit).
    /// Whether the award's target counts references worked rather than references confirmed.</summary>
    public bool TargetCountsWorked { get; init; } = false;
    /// <summary>
    /// When true, cell keys contain zero-padded numbers (e.g. "01", "42",
    /// "200") and will be sorted numerically rather than alphabetically.
    /// Keys that parse as integers sort numerically, so "2" comes before "10". Other keys follow,
    /// ordered by ordinal key. This takes precedence over the DXCC label ordering.
    /// </summary>
    public bool SortNumeric { get; init; } = false;
}
