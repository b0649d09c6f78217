namespace LogBook.Core.Contest;

// A QSO's contest-relevant facts, for template exchange/dupe/multiplier
// math.
public sealed record ContestQso(
    string Callsign,
    string Band,
    string ModeClass,
    DateTime TimeUtc,
    string? ReceivedExchange,
    int? Dxcc,
    int? CqZone);
