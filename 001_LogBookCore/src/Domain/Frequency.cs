using System.Globalization;

namespace LogBook.Core.Domain;

// Frequency text <-> canonical Hz.
//
// The unit rule: a value below 1000 is MHz, a value of 1000 or more, or one
// written with both a dot and a comma, is kHz.
// So 144.305 and 144305 are both 144.305 MHz. Results at or above 300 GHz
// are rejected. Kept here, UI-free, so tests and every entry field share
// one parser.
public static class Frequency
{
    public static long? ParseToHz(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var s = text.Trim();
        // A comma is the decimal separator; when a string holds both, the
        // dots are thousands separators and are dropped, and the value is
        // kHz, as in the display form "0.472,000". Anything
        // non-numeric still fails below.
        bool grouped = s.Contains('.') && s.Contains(',');
        s = grouped
            ? s.Replace(".", "").Replace(',', '.')
            : s.Replace(',', '.');
        // Zero and negative values fail here, as does any text that does not parse.
        if (!decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
            || value <= 0) return null;
        // 144.305 gives 144,305,000 Hz and 7074 gives 7,074,000 Hz, but 1296.2 is read as kHz,
        // giving 1,296,200 Hz.
        var hz = value >= 1000 || grouped ? value * 1_000m : value * 1_000_000m;
        if (hz <= 0 || hz >= 300_000_000_000m) return null;
        // Math.Round rounds half to even, so 7074.0005 gives 7,074,000 Hz.
        return (long)Math.Round(hz);
    }

    // Display form: "144.305,000" — dot after MHz, comma before the sub-kHz
    // digits.
    public static string FormatDisplay(long hz)
    {
        // Zero or negative gives an empty string.
        if (hz <= 0) return "";
        var khz = hz / 1000;
        // 7,074,000 Hz gives "7.074,000" and 144,305,000 Hz gives "144.305,000".
        return $"{khz / 1000}.{khz % 1000:000},{hz % 1000:000}";
    }

    // MHz decimal for ADIF FREQ: six decimal places with trailing zeros
    // trimmed, but at least three decimal places kept (144.710, never
    // 144.71).
    public static string FormatMHz(long hz)
    {
        var v = (decimal)hz / 1_000_000m;
        // 144,710,000 Hz trims to "144.71", which is below three decimals, so it becomes
        // "144.710". 14,074,500 Hz stays "14.0745".
        var s = v.ToString("0.000000", CultureInfo.InvariantCulture).TrimEnd('0');
        var dot = s.IndexOf('.');
        return dot >= 0 && s.Length - dot - 1 < 3 ? v.ToString("0.000", CultureInfo.InvariantCulture) : s;
    }
}
