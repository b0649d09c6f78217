using LogBook.Core.Domain;

namespace LogBook.Core.Stats;

/// <summary>State of an entity for the worked / confirmed logic.</summary>
public enum WorkedState
{
    /// <summary>Never worked.</summary>
    NotWorked,
    /// <summary>Worked at least once.</summary>
    Worked,
    /// <summary>Confirmed for the selected service (LoTW or eQSL).</summary>
    Confirmed,
}

/// <summary>
/// Why a spotted station is interesting, i.e. what an operator still needs (the Statistik
/// black-to-colour logic, applied per spot). Ordered by priority: the first match wins.
/// </summary>
public enum SpotNeed
{
    /// <summary>A callsign never worked before.</summary>
    NewOne,
    /// <summary>Worked before, but not on this band yet (needed for BAWC / DXCC Band Challenge).</summary>
    NewBand,
    /// <summary>Worked this band, but not in this mode yet.</summary>
    NewMode,
    /// <summary>Worked, but not yet confirmed on the selected service.</summary>
    NotConfirmed,
    /// <summary>Worked and confirmed - nothing needed.</summary>
    Confirmed,
    /// <summary>Worked on this band and mode - only useful for a QSO party's dupe rule.</summary>
    Dupe,
    /// <summary>Nothing about the station yet (no callsign details for it).</summary>
    Unknown,
}
