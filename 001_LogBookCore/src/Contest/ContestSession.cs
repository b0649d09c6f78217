/*
 * Keeps a contest's QSOs in memory and answers the questions asked while logging: whether a call
 * is a dupe, whether it brings a new multiplier, and the multiplier total, hourly rate and
 * per-band counts. Check only inspects the list, so the caller logs the QSO with Add afterwards.
 */
namespace LogBook.Core.Contest;

/// <summary>In-memory log of a contest session (dupe sheet + score).</summary>
public sealed class ContestSession
{
    private readonly List<ContestQso> _qsos = new();

    public ContestSession(ContestSettings settings) => Settings = settings;

    public ContestSettings Settings { get; }
    public IReadOnlyList<ContestQso> Qsos => _qsos;

    public void Load(IEnumerable<ContestQso> qsos)
    {
        _qsos.Clear();
        _qsos.AddRange(qsos.OrderBy(q => q.TimeUtc));
    }

    /// <summary>
    /// Appends without re-sorting, unlike Load, so the list stays in time order only if QSOs arrive
    /// in time order.
    /// </summary>
    public void Add(ContestQso q) => _qsos.Add(q);

    private static string Norm(string call) => call.Trim().ToUpperInvariant();

    /// <summary>Multiplier derived from a QSO for the configured kind.</summary>
    public string? MultiplierOf(ContestQso q) => Settings.Multiplier switch
    {
        MultiplierKind.Dxcc => q.Dxcc?.ToString(),
        MultiplierKind.CqZone => q.CqZone?.ToString(),
        MultiplierKind.Wpx => LogBook.Core.Awards.WpxPrefix.Of(q.Callsign),
        MultiplierKind.Exchange => string.IsNullOrWhiteSpace(q.ReceivedExchange)
            ? null : q.ReceivedExchange!.Trim().ToUpperInvariant(),
        _ => null,
    };

    public ContestCheck Check(ContestQso candidate)
    {
        var call = Norm(candidate.Callsign);
        var prior = _qsos.Where(q => Norm(q.Callsign) == call).ToList();
        // The default rule counts a dupe only on the same band and the same mode class.
        bool isDupe = Settings.Dupes switch
        {
            DupeRule.PerBand => prior.Any(q => q.Band.Equals(candidate.Band, StringComparison.OrdinalIgnoreCase)),
            DupeRule.Once => prior.Count > 0,
            _ => prior.Any(q => q.Band.Equals(candidate.Band, StringComparison.OrdinalIgnoreCase)
                                && q.ModeClass == candidate.ModeClass),
        };
        var key = MultiplierOf(candidate);
        // A multiplier is new when no logged QSO yields the same key; with per-band multipliers,
        // only QSOs on the candidate's band count.
        bool isNew = key != null && !_qsos.Any(q => MultiplierOf(q) == key
            && (!Settings.MultiplierPerBand || q.Band.Equals(candidate.Band, StringComparison.OrdinalIgnoreCase)));
        return new ContestCheck(isDupe, prior.Select(q => q.Band).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            key, isNew);
    }

    /// <summary>
    /// Counts distinct (multiplier, band) pairs, with a blank band when multipliers are not per
    /// band: DXCC 291 on 20m and 40m counts 2 per band, otherwise 1.
    /// </summary>
    public int Multipliers => Settings.Multiplier == MultiplierKind.None
        ? 0
        : _qsos.Select(q => (M: MultiplierOf(q), Band: Settings.MultiplierPerBand ? q.Band.ToLowerInvariant() : ""))
               .Where(x => x.M != null).Distinct().Count();

    /// <summary>
    /// Scales the QSOs in the window to an hourly figure: 30 QSOs in 10 minutes gives 180.
    /// </summary>
    public int Rate(DateTime nowUtc, int minutes) =>
        (int)Math.Round(_qsos.Count(q => q.TimeUtc > nowUtc.AddMinutes(-minutes) && q.TimeUtc <= nowUtc) * 60.0 / minutes);

    public IReadOnlyList<(string Band, int Count)> PerBand()
        => _qsos.GroupBy(q => q.Band.ToLowerInvariant())
                .Select(g => (g.Key, g.Count())).ToList();

    /// <summary>
    /// Pads to at least three digits: 7 gives "007", and 1234 stays "1234".
    /// </summary>
    public static string Serial(int n) => n.ToString("000", System.Globalization.CultureInfo.InvariantCulture);
}
