using System.Text.RegularExpressions;

namespace LogBook.Core.Validation;

/// <summary>
/// Validazione/normalizzazione del Maidenhead locator (grid square). Logica pura.
/// I formati validi sono 4, 6 o 8 caratteri alfanumerici alterni lettera/cifra:
/// field (A–R), square (cifra), opzionalmente subsquare (A–X) e, dopo questo,
/// extended square (cifra).
/// </summary>
public static partial class MaidenheadLocator
{
    // 4/6/8 caratteri alfanumerici alterni: field (A–R), square (cifra),
    // subsquare opzionale (A–X) seguito da extended square opzionale (cifra).
    [GeneratedRegex(@"^[A-R]{2}[0-9]{2}(?:[A-X]{2}(?:[0-9]{2})?)?$")]
    private static partial Regex LocatorRegex();

    /// <summary>Normalizza un locator: trim e maiuscolo.</summary>
    public static string Normalize(string locator)
        => (locator ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>True se il locator è valido (4/6/8 caratteri). Case-insensitive.</summary>
    public static bool IsValid(string locator)
        => LocatorRegex().IsMatch(Normalize(locator));

    /// <summary>
    /// Converte un Maidenhead locator nelle coordinate del <em>centro</em> del riquadro.
    /// </summary>
    /// <returns>(lat, lon) in gradi: lat compresa tra −90 e 90, lon tra −180 e 180.</returns>
    /// <exception cref="ArgumentException">Se il locator non è valido (vedi <see cref="IsValid"/>).</exception>
    public static (double Lat, double Lon) ToCoordinates(string locator)
    {
        var loc = Normalize(locator);
        // Validating the normalized text guarantees 4, 6 or 8 characters in the expected ranges,
        // so the indexing below stays in bounds.
        if (!IsValid(loc))
            throw new ArgumentException($"Locatore non valido: '{locator}'", nameof(locator));

        // Base: campo (20° × 10°) + quadrato (2° × 1°).
        double lon = (loc[0] - 'A') * 20 - 180 + (loc[2] - '0') * 2;
        // Example "JN45": lon = 9·20 − 180 + 4·2 = 8, lat = 13·10 − 90 + 5 = 45.
        double lat = (loc[1] - 'A') * 10 - 90 + (loc[3] - '0');

        // Larghezza/altezza della cella corrente; verrà dimezzata per il centro
        // dopo l'ultimo raffinamento.
        double cellW = 2.0, cellH = 1.0;

        if (loc.Length >= 6)
        {
            // Letters A–X split the square into 24 steps: 2/24° of longitude and 1/24° of
            // latitude.
            lon += (loc[4] - 'A') * (2.0 / 24.0);
            lat += (loc[5] - 'A') * (1.0 / 24.0);
            cellW = 2.0 / 24.0;
            cellH = 1.0 / 24.0;
        }
        if (loc.Length == 8)
        {
            // The pattern allows the last two digits only after a subsquare, so cellW and cellH
            // already hold the 1/24 sizes here.
            lon += (loc[6] - '0') * (cellW / 10.0);
            lat += (loc[7] - '0') * (cellH / 10.0);
            cellW /= 10.0;
            cellH /= 10.0;
        }

        // Adding half of the last cell gives the centre: "JN45" becomes (45.5, 9.0).
        return (lat + cellH / 2.0, lon + cellW / 2.0);
    }
}
