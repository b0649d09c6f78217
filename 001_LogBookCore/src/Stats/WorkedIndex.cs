using LogBook.Core.Domain;

namespace LogBook.Core.Stats;

/// <summary>
/// Stato worked incrementale per il SpotNeed, come indice: l'elenco completo dei QSO si
/// scansiona una volta sola e i giudizi per spot sono consultazioni O(1), senza rilettura
/// dei QSO né ricalcolo per ogni spot.
/// </summary>
public sealed class WorkedIndex
{
    private readonly HashSet<string> _countries = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<(string, string)> _countryBand = [];
    private readonly HashSet<(string, string)> _countryMode = [];
    private readonly HashSet<(string, string)> _confirmedBand = [];
    private readonly HashSet<(string, string, string)> _callBandMode = [];

    public static WorkedIndex Build(IEnumerable<Entry> qsos)
    {
        var index = new WorkedIndex();
        foreach (var q in qsos)
        {
            // Both Build and Judge pass the mode through WorkedStats.ModeClass, so dupe and
            // new-mode checks compare classes, not raw modes.
            string mc = WorkedStats.ModeClass(q.Mode);
            // Stored before the country check, so QSOs without a country still make later spots
            // Dupe.
            index._callBandMode.Add((q.Callsign.ToUpperInvariant(), q.Band, mc));
            if (string.IsNullOrEmpty(q.Country)) continue;
            string c = q.Country.ToUpperInvariant();
            index._countries.Add(c);
            index._countryBand.Add((c, q.Band));
            index._countryMode.Add((c, mc));
            // Confirmation is tracked per country and band only; mode plays no part.
            if (q.Confirmed) index._confirmedBand.Add((c, q.Band));
        }
        return index;
    }

    /// <summary>
    /// Need per uno spot: <see cref="SpotNeed.Unknown"/> senza banda; <see cref="SpotNeed.Dupe"/>
    /// sulla stessa tripletta indicativo/banda/classe di mode; <see cref="SpotNeed.Unknown"/>
    /// senza paese; altrimenti la catena NewOne→NewBand→NewMode→Confirmed/NotConfirmed,
    /// con la conferma valutata per paese e banda.
    /// </summary>
    public SpotNeed Judge(string callsign, string country, string band, string adifMode)
    {
        if (band == null) return SpotNeed.Unknown;
        string mc = WorkedStats.ModeClass(adifMode);
        // Callsign must not be null, since ToUpperInvariant is called on it.
        if (_callBandMode.Contains((callsign.ToUpperInvariant(), band, mc)))
            return SpotNeed.Dupe;
        if (string.IsNullOrEmpty(country)) return SpotNeed.Unknown;
        string co = country.ToUpperInvariant();
        // The first missing level wins, so an unworked country reports NewOne even when band and
        // mode are also new.
        if (!_countries.Contains(co)) return SpotNeed.NewOne;
        if (!_countryBand.Contains((co, band))) return SpotNeed.NewBand;
        if (!_countryMode.Contains((co, mc))) return SpotNeed.NewMode;
        return _confirmedBand.Contains((co, band)) ? SpotNeed.Confirmed : SpotNeed.NotConfirmed;
    }

    public sealed record Entry(
        string Callsign,
        string Country,
        string Band,
        string Mode,
        bool Confirmed);
}
