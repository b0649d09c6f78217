namespace LogBook.Core.Stats;

using LogBook.Core.Domain;

/// <summary>
/// Calculates the "needed" indicators for the currently entered QSO, from the QSO archive.
/// A cell is new when the call has not been worked there yet, worked when it has been worked but not
/// confirmed, and confirmed when at least one confirmation method has confirmed it.
/// </summary>
public sealed class WorkedStats
{
    /// <summary>Is this a new one (no contact with the same call in any band)?</summary>
    public bool NewOne { get; private init; }

    /// <summary>Is it a new band for this call (no contact on this band)?</summary>
    public bool NewBand { get; private init; }

    /// <summary>Is it a new mode for this call (no contact in this mode class)?</summary>
    public bool NewMode { get; private init; }

    /// <summary>Is it a new grid for this call (null when no locator has been entered)?</summary>
    public bool? NewGrid { get; private init; }

    /// <summary>Is it a new grid on this band (null when no locator has been entered)?</summary>
    public bool? NewGridBand { get; private init; }

    /// <summary>
    /// Per confirmation method, the (one / band / mode) confirmation state. The dictionary is keyed
    /// by method in the order followed by <see cref="Services"/> — the display order of the table.
    /// </summary>
    public IReadOnlyDictionary<ConfirmationService, (WorkedState One, WorkedState Band, WorkedState Mode)>
        ByService { get; private init; } = new Dictionary<ConfirmationService, (WorkedState, WorkedState, WorkedState)>();

    /// <summary>
    /// The grid table: for each band (e.g. "20m") and mode class (PH/CW/DIG), whether the call
    /// has been worked there and whether the worked QSOs have been confirmed. The dictionary is
    /// keyed by mode class; each cell is ordered as in <see cref="GridBands"/>.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyList<BandCell>>
        Grid { get; private init; } = new Dictionary<string, IReadOnlyList<BandCell>>();

    /// <summary>ADIF mode → one of the three mode classes of the grid (PH/CW/DIG).</summary>
    public static string ModeClass(string adifMode) => adifMode.ToUpperInvariant() switch
    {
        "CW" => "CW",
        "AM" or "FM" or "SSB" or "USB" or "LSB" or "DIGITALVOICE" => "PH",
        _ => "DIG",
    };

    /// <summary>
    /// Returns at the first confirmed QSO, so one confirmation is enough. An empty sequence gives
    /// NotWorked.
    /// </summary>
    private static WorkedState State(IEnumerable<WorkedQso> qsos, Func<WorkedQso, bool> confirmed)
    {
        bool any = false;
        foreach (WorkedQso q in qsos)
        {
            if (confirmed(q)) return WorkedState.Confirmed;
            any = true;
        }
        return any ? WorkedState.Worked : WorkedState.NotWorked;
    }

    /// <summary>
    /// Calculates the indicators. <paramref name="callsign"/> is only used to recognise "this" call
    /// in the grid cells (case-insensitive).
    /// </summary>
    public static WorkedStats Compute(string callsign, string band, string adifMode,
        IReadOnlyList<WorkedQso> country, IReadOnlyList<WorkedQso> grid)
    {
        // With no mode, inMode stays empty and NewMode is forced to false. Any mode other than CW
        // or the phone modes counts as DIG, e.g. "RTTY"; an archived QSO with no mode is in no class.
        string? modeClass = adifMode is null ? null : ModeClass(adifMode);
        // With a null band only QSOs without a band match, and NewBand is forced to false.
        List<WorkedQso> onBand = country.Where(q => q.Band == band).ToList();
        List<WorkedQso> inMode = country.Where(q => q.Mode is not null && ModeClass(q.Mode) == modeClass).ToList();
        // Each tuple covers all contacts, this band, and this mode class. A QSO counts only if
        // this very service is in its Confirmed set.
        Dictionary<ConfirmationService, (WorkedState, WorkedState, WorkedState)> byService =
            Services.ToDictionary(
                s => s,
                s => (
                    State(country, q => q.Confirmed.Contains(s)),
                    State(onBand, q => q.Confirmed.Contains(s)),
                    State(inMode, q => q.Confirmed.Contains(s))));
        // Unlike byService, a grid cell is confirmed by any method at all. QSOs on bands outside
        // GridBands never reach the grid.
        Dictionary<string, IReadOnlyList<BandCell>> gridByMode = ModeClasses.ToDictionary(
            mc => mc,
            mc => (IReadOnlyList<BandCell>)GridBands.Select(b =>
            {
                List<WorkedQso> onMode = country.Where(q => q.Band == b && q.Mode is not null && ModeClass(q.Mode) == mc).ToList();
                // The flag is set only when the given call, ignoring case, is among this cell's
                // QSOs.
                return new BandCell(b, State(onMode, q => q.Confirmed.Count > 0),
                    onMode.Any(q => string.Equals(q.Callsign, callsign, StringComparison.OrdinalIgnoreCase)));
            }).ToList());
        // An empty grid list makes NewGridBand true, because All over nothing is true. A null list
        // leaves both grid flags null.
        return new WorkedStats
        {
            NewOne = country.Count == 0,
            NewBand = band is not null && onBand.Count == 0,
            NewMode = modeClass is not null && inMode.Count == 0,
            NewGrid = grid is null ? null : grid.Count == 0,
            NewGridBand = grid is null ? null : grid.All(q => q.Band != band),
            ByService = byService,
            Grid = gridByMode,
        };
    }

    /// <summary>The bands of the grid, in cell order.</summary>
    public static readonly string[] GridBands =
        { "160m", "80m", "60m", "40m", "30m", "20m", "17m", "15m", "12m", "10m", "6m", "4m", "2m", "70cm" };

    /// <summary>The mode classes of the grid, in display order.</summary>
    public static readonly string[] ModeClasses = { "PH", "CW", "DIG" };

    /// <summary>The confirmation methods, in the display order of the table.</summary>
    public static readonly ConfirmationService[] Services =
    {
        ConfirmationService.PaperQsl, ConfirmationService.Eqsl,
        ConfirmationService.Lotw, ConfirmationService.QrzCom, ConfirmationService.ClubLog,
    };
}

/// <summary>
/// One cell of the grid: the state for a band/mode class pair, and whether this very call was worked there.
/// </summary>
public sealed record BandCell(string Band, WorkedState State, bool ThisCallsign);
