using LogBook.Core.Domain;

namespace LogBook.Core.Awards;

/// <summary>
/// Pure-data projection of a QSO that contributes to at least one award.
///
/// The Awards engine intentionally doesn't depend on the Stations domain
/// — every field below is a denormalised lookup key (DXCC entity id,
/// state code, ITU zone, ...) baked in at write time. That keeps every
/// per-QSO classifier a trivial dictionary lookup with no joins.
///
/// Nullable fields are nullable on the QSO side too — many older QSOs
/// don't have grid / IOTA / SOTA refs, and the award aggregator just
/// won't increment counts for those refs.
/// </summary>
public sealed record AwardQso(
    string                                 Callsign,
    string?                                Band,
    string?                                Mode,
    int?                                   Dxcc,
    string?                                Country,
    int?                                   CqZone,
    string?                                Continent,
    string?                                State,
    string?                                Grid,
    IReadOnlyList<string>                  Iota,
    IReadOnlySet<ConfirmationService>      Confirmed,
    string?                                PropMode = null,
    IReadOnlyList<string>                  Sota     = null!,
    IReadOnlyList<string>                  Pota     = null!,
    IReadOnlyList<string>                  Wwff     = null!);
