namespace LogBook.Rotator;

/// <summary>
/// Aritmetica dei rotori: gradi geografici contro gradi dello strumento. Comodo
/// tenerlo fuori dai driver.
/// </summary>
public static class RotorMath
{
    /// <summary>Riduce a <c>0 … 360</c>.</summary>
    public static double Normalize(double deg)
    {
        double r = deg % 360;
        if (r < 0) r += 360;
        // A tiny negative remainder such as -1e-14 plus 360 rounds to exactly 360.0, so this maps
        // it to 0.
        return r >= 360 ? 0 : r;
    }

    /// <summary>Quanto infilare lo <see cref="RotorLimits.Offset"/> alla posizione dello
    /// strumento per avere l'azimut di Rosa dei Venti alla card.</summary>
    public static double ToBearing(double position, RotorLimits limits) =>
        Normalize(position + limits.Offset);

    /// <summary>Direzione opposta, per quando l'impostazione è in short path.</summary>
    public static double Opposite(double bearing) => Normalize(bearing + 180);

    /// <summary>
    /// Posizione strumento per la rotta voluta, scegliendo il giro più vicino a dove è il
    /// rotore ora purché stia tutta dentro il tratto.
    /// </summary>
    public static double TargetPosition(double bearing, double currentPosition, RotorLimits limits)
    {
        // Instrument degrees, for example bearing 10 with offset 30 gives 340.
        double wanted = Normalize(bearing - limits.Offset);
        // Angular distance of 0 to 180 degrees: wanted 350 and edge 10 give |Normalize(520) - 180|
        // = 20.
        double distToEdge(double edge) =>
            Math.Abs(Normalize(wanted - Normalize(edge) + 180) - 180);
        // Giri sopra e sotto la rotta voluta, fino a coprire l'intera escursione del
        // rotore.
        double? best = null;
        // Starts at the lowest turn not below Min. The 1e-9 slack keeps a position sitting exactly
        // on Min or Max. South180 with wanted 270 gives k = ceil(-1.25) = -1, so the only
        // candidate is -90.
        for (double k = Math.Ceiling((limits.Min - wanted) / 360 - 1e-9);
             wanted + k * 360 <= limits.Max + 1e-9;
             k++)
        {
            double p = wanted + k * 360;
            if (p < limits.Min - 1e-9) continue;
            // With North450, wanted 30 and current 400, 390 wins over 30. A tie keeps the lower
            // candidate.
            if (best is null || Math.Abs(p - currentPosition) < Math.Abs(best.Value - currentPosition))
                best = p;
        }
        if (best is not null)
            return Math.Round(best.Value, 1);
        // Può succedere quando l'intervallo non copre un giro intero e la rotta cade fuori:
        // si va al fondoscala più vicino alla rotta.
        return distToEdge(limits.Min) <= distToEdge(limits.Max) ? limits.Min : limits.Max;
    }

    /// <summary>Angolo d'innalzamento dentro gli estremi dello strumento.</summary>
    public static double ClampElevation(double elevation, RotorLimits limits) =>
        Math.Clamp(elevation, limits.ElMin, limits.ElMax);

    /// <summary>Posizione dentro il tratto.</summary>
    public static double Clamp(double position, RotorLimits limits) =>
        Math.Clamp(position, limits.Min, limits.Max);

    /// <summary>Sedici venti in stringa.</summary>
    public static string CompassPoint(double bearing)
    {
        string[] pt = ["N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE",
                       "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW"];
        // Each point covers 22.5 degrees centred on it. 359 gives 15.96, which rounds to 16 and
        // wraps by %16 to N.
        return pt[(int)Math.Round(Normalize(bearing) / 22.5) % 16];
    }
}
