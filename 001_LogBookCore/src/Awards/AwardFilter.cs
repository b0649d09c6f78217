using LogBook.Core.Domain;

namespace LogBook.Core.Awards;

/// <summary>
/// Filter applied to the scan — narrow the QSO universe before computing
/// progress. Used for "DXCC mixed", "DXCC CW", "DXCC LoTW-only" panels etc.
/// </summary>
public sealed record AwardFilter(
    AwardModeClass ModeClass,
    IReadOnlySet<ConfirmationService> ValidConfirmations,
    bool           IncludeSatellite = true);
