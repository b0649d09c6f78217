using System.Globalization;
using System.Text;
using LogBook.Core.Adif;

namespace LogBook.Core.Cabrillo;

/// <summary>Header fields for a CQP/CQWW/BARTG/IARU-HF Cabrillo 3.0 log.
/// These go in the file header — the exchange columns do NOT.</summary>
public sealed class CabrilloHeader
{
    public string Contest { get; set; } = "";        // CQP, CQ-WW-SSB, BARTG-RTTY, IARU-HF
    public string Callsign { get; set; } = "";
    public string Location { get; set; } = "DX";     // CQP: CA for Californians, DX otherwise
    public string CategoryOperator { get; set; } = "SINGLE-OP";
    public string CategoryAssisted { get; set; } = "NON-ASSISTED";
    public string CategoryBand { get; set; } = "ALL";
    public string CategoryMode { get; set; } = "MIXED";
    public string CategoryPower { get; set; } = "HIGH";
    public string CategoryStation { get; set; } = "FIXED";
    public string CategoryTransmitter { get; set; } = "ONE";
    public string CategoryOverlay { get; set; } = "";

    public string GridLocator { get; set; } = "";     // QTH
    public string ClaimedScore { get; set; } = "";
    public string Club { get; set; } = "";
    public string Name { get; set; } = "";
    public string Address { get; set; } = "";
    public string AddressCity { get; set; } = "";
    public string AddressPostalCode { get; set; } = "";
    public string AddressCountry { get; set; } = "";
    public string Email { get; set; } = "";
    public string Operators { get; set; } = "";
    public string Soapbox { get; set; } = "";
}

/// <summary>How this contest forms the exchange columns (they're not the
/// same everywhere — that's the whole point of the formats).</summary>
public sealed class CabrilloOptions
{
    /// <summary>Fixed: the literal value; otherwise the logged sent exchange,
    /// or the running number when none is logged. With Qth a numeric
    /// exchange is written as three digits.</summary>
    public SentExchangeKind SentKind { get; set; } = SentExchangeKind.Qth;
    /// <summary>Value sent when <see cref="SentKind"/> is Fixed.</summary>
    public string SentFixed { get; set; } = "";
    /// <summary>Leave the RST columns out of the QSO lines.</summary>
    public bool NoRst { get; set; } = false;
    public string CreatedBy { get; set; } = "LogStation";
}

/// <summary>
/// In QsoLine, Serial and SentExchange both take the default branch; only Qth adds the three-digit
/// padding.
/// </summary>
public enum SentExchangeKind { Qth, Serial, Fixed, SentExchange }

/// <summary>Cabrillo 3.0 exporter for the event logs.
///
/// Cabrillo is not an ADIF file with headers bolted on: the QSO lines are
/// fixed-width, and each contest fills the same columns with a different
/// exchange. Hence the explicit columns, numeric exchanges written as three
/// digits, and no RST when the exchange has none.</summary>
public static class CabrilloWriter
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>The contest ids offered for the CONTEST header.</summary>
    public static readonly string[] Contests =
    {
        "CQ-WW-CW", "CQ-WW-SSB", "CQ-WW-RTTY",
        "CQ-WPX-CW", "CQ-WPX-SSB", "CQ-WPX-RTTY",
        "CQ-160-CW", "CQ-160-SSB",
        "ARRL-DX-CW", "ARRL-DX-SSB", "ARRL-10", "ARRL-160", "ARRL-RTTY",
        "IARU-HF",
        "WAE-DX-CW", "WAE-DX-SSB", "WAE-DX-RTTY", "ARI-DX",
        "EU-HF", "EUDXC", "OK-OM-DX-CW", "OK-OM-DX-SSB", "RDXC", "HELVETIA",
        "UBA-DX-CW", "UBA-DX-SSB", "SP-DX", "LZ-DX", "YO-DX", "JIDX-CW",
        "JIDX-SSB", "AP-SPRINT", "NAQP-CW", "NAQP-SSB", "NAQP-RTTY",
        "BARTG-RTTY", "SCC-RTTY", "FT8-DMC", "WW-DIGI",
        "CQ-VHF", "IARU-VHF", "IARU-UHF", "MARCONI-MEMORIAL",
    };

    public static readonly string[] Operator = { "SINGLE-OP", "MULTI-OP", "CHECKLOG" };
    public static readonly string[] Assisted = { "NON-ASSISTED", "ASSISTED" };
    public static readonly string[] Band = { "ALL", "160M", "80M", "40M", "20M", "15M", "10M", "6M", "4M", "2M",
        "222", "432", "902", "1.2G", "2.3G", "3.4G", "5.7G", "10G", "VHF-3-BAND", "VHF-FM-ONLY" };
    public static readonly string[] Mode = { "MIXED", "CW", "SSB", "RTTY", "DIGI", "FM" };
    public static readonly string[] Power = { "HIGH", "LOW", "QRP" };
    public static readonly string[] Station = { "FIXED", "MOBILE", "PORTABLE", "ROVER", "ROVER-LIMITED", "ROVER-UNLIMITED",
        "EXPEDITION", "HQ", "SCHOOL", "DISTRIBUTED" };
    public static readonly string[] Transmitter = { "ONE", "TWO", "LIMITED", "UNLIMITED", "SWL" };
    public static readonly string[] Overlay = { "", "CLASSIC", "ROOKIE", "TB-WIRES", "YOUTH", "NOVICE-TECH", "OVER-50" };

    /// <summary>
    /// Header tags with blank values are left out, so empty defaults such as CATEGORY-OVERLAY never
    /// appear. Every line ends in CRLF.
    /// </summary>
    public static string Write(CabrilloHeader h, IReadOnlyList<AdifRecord> qsos, CabrilloOptions o)
    {
        var sb = new StringBuilder();
        sb.Append("START-OF-LOG: 3.0\r\n");
        H("CONTEST", h.Contest.ToUpperInvariant());
        H("CALLSIGN", h.Callsign.ToUpperInvariant());
        H("LOCATION", h.Location.ToUpperInvariant());
        H("CATEGORY-OPERATOR", h.CategoryOperator);
        H("CATEGORY-ASSISTED", h.CategoryAssisted);
        H("CATEGORY-BAND", h.CategoryBand);
        H("CATEGORY-MODE", h.CategoryMode);
        H("CATEGORY-POWER", h.CategoryPower);
        H("CATEGORY-STATION", h.CategoryStation);
        H("CATEGORY-TRANSMITTER", h.CategoryTransmitter);
        H("CATEGORY-OVERLAY", h.CategoryOverlay);
        H("GRID-LOCATOR", h.GridLocator.ToUpperInvariant());
        H("CLAIMED-SCORE", h.ClaimedScore);
        H("CLUB", h.Club);
        H("CREATED-BY", o.CreatedBy);
        H("NAME", h.Name);
        H("EMAIL", h.Email);
        // Each non-empty line of a multi-line address becomes its own ADDRESS tag. A trailing \r
        // from CRLF input is removed by the Trim in H.
        foreach (var line in h.Address.Split('\n', StringSplitOptions.RemoveEmptyEntries)) H("ADDRESS", line);
        H("ADDRESS-CITY", h.AddressCity);
        H("ADDRESS-POSTALCODE", h.AddressPostalCode);
        H("ADDRESS-COUNTRY", h.AddressCountry);
        H("OPERATORS", h.Operators.ToUpperInvariant());
        foreach (var line in h.Soapbox.Split('\n', StringSplitOptions.RemoveEmptyEntries)) H("SOAPBOX", line);

        var serial = 0;
        // The sort is stable, so QSOs with the same start keep their input order. Serials start at
        // 1.
        foreach (var q in qsos.OrderBy(Start))
        {
            // Serial sent: number in chronological order of the contest.
            serial++;
            sb.Append(QsoLine(q, h.Callsign, o, serial)).Append("\r\n");
        }
        sb.Append("END-OF-LOG:\r\n");
        return sb.ToString();

        void H(string tag, string value)
        {
            if (!string.IsNullOrWhiteSpace(value)) sb.Append(tag).Append(": ").Append(value.Trim()).Append("\r\n");
        }
    }

    /// <summary>One <c>QSO:</c> line. Columns: FREQ MODE DATE TIME CALL
    /// SENT(RST) SENTNR(exch) RCVD(RST) RCVDNR(exch).</summary>
    public static string QsoLine(AdifRecord q, string myCall, CabrilloOptions o, int serial)
    {
        var when = Start(q);
        var mode = ModeOf(q.Get("MODE"), q.Get("SUBMODE"));
        // PH and FM default to a two-digit report, all other classes to 599.
        var defaultRst = (mode == "PH" || mode == "FM") ? "59" : "599";

        string sentRst = o.NoRst ? "" : Rst(q.Get("RST_SENT"), defaultRst);
        string rcvdRst = o.NoRst ? "" : Rst(q.Get("RST_RCVD"), defaultRst);
        // Every kind but Fixed takes STX_STRING, then STX, then the running serial.
        string sent = o.SentKind switch
        {
            SentExchangeKind.Fixed => o.SentFixed.Trim().ToUpperInvariant(),
            _ => (q.Get("STX_STRING") ?? q.Get("STX") ?? serial.ToString(Inv)).ToUpperInvariant(),
        };
        // Only Qth pads a numeric value: "5" becomes "005", while 1234 stays "1234".
        if (o.SentKind == SentExchangeKind.Qth && int.TryParse(sent, out var serialToFormat))
            sent = serialToFormat.ToString("000", Inv);
        var rcvd = (q.Get("SRX_STRING") ?? q.Get("SRX") ?? "").ToUpperInvariant();
        // A numeric SRX is padded, so "7" becomes "007". SRX_STRING is written as logged.
        if (int.TryParse(rcvd, out var rn) && q.Get("SRX_STRING") == null) rcvd = rn.ToString("000", Inv);

        var line = new StringBuilder("QSO: ");
        // The frequency is right-aligned in five characters, so "7030" becomes " 7030".
        line.Append(Freq(q).PadLeft(5)).Append(' ');
        line.Append(mode).Append(' ');
        line.Append(when.ToString("yyyy-MM-dd HHmm", Inv)).Append(' ');
        // STATION_CALLSIGN on the record overrides the header callsign.
        line.Append((q.Get("STATION_CALLSIGN") ?? myCall).ToUpperInvariant().PadRight(13)).Append(' ');
        // With NoRst both RST columns and their separators drop out, so each exchange moves left.
        if (!o.NoRst) line.Append(sentRst.PadRight(3)).Append(' ');
        line.Append(sent.PadRight(6)).Append(' ');
        line.Append((q.Get("CALL") ?? "").ToUpperInvariant().PadRight(13)).Append(' ');
        if (!o.NoRst) line.Append(rcvdRst.PadRight(3)).Append(' ');
        line.Append(rcvd.PadRight(6));
        // Padding only widens a value. TrimEnd strips the padding after the last column.
        return line.ToString().TrimEnd();
    }

    private static string Rst(string? rst, string def) =>
        string.IsNullOrWhiteSpace(rst) ? def : rst.Trim();

    /// <summary>Frequency in kHz below 30 MHz, the band designator above it;
    /// taken from the band when no frequency is logged.</summary>
    public static string Freq(AdifRecord q)
    {
        double mhz = double.TryParse(q.Get("FREQ"), NumberStyles.Float, Inv, out var v) ? v : 0;
        // A missing, unparseable or non-positive FREQ falls back to the band, and an unknown band
        // writes "0".
        if (mhz <= 0) return BandDesignator(q.Get("BAND"));
        // Below 30 MHz the value is in whole kHz: 7.0304 becomes "7030".
        if (mhz < 30) return Math.Round(mhz * 1000).ToString(Inv);
        // Each case covers everything up to its limit: 145.5 MHz gives "144" and 433 gives "432".
        return mhz switch
        {
            < 54 => "50", < 72 => "70", < 148 => "144", < 225 => "222", < 450 => "432",
            < 928 => "902", < 1300 => "1.2G", < 2450 => "2.3G", < 3500 => "3.4G", < 5925 => "5.7G",
            < 10500 => "10G", < 24250 => "24G", _ => "LIGHT",
        };
    }

    private static string BandDesignator(string? band) => (band ?? "").ToLowerInvariant() switch
    {
        "160m" => "1800", "80m" => "3500", "60m" => "5300", "40m" => "7000", "30m" => "10100",
        "20m" => "14000", "17m" => "18068", "15m" => "21000", "12m" => "24890", "10m" => "28000",
        "6m" => "50", "4m" => "70", "2m" => "144", "1.25m" => "222", "70cm" => "432", "33cm" => "902",
        "23cm" => "1.2G", _ => "0"
    };

    /// <summary>Cabrillo's five mode classes, from the full ADIF mode/submode.</summary>
    public static string ModeOf(string? mode, string? submode)
    {
        var m = (mode ?? "").ToUpperInvariant();
        // Any mode not listed, such as FT8 or PSK31, is written as DG.
        return m switch
        {
            "CW" => "CW",
            "SSB" or "USB" or "LSB" or "PHONE" or "AM" or "PH" => "PH",
            "FM" => "FM",
            "RTTY" => "RY",
            _ => "DG",
        };
    }

    private static DateTime Start(AdifRecord q)
    {
        // A missing date or time becomes 1970-01-01 or 00:00, and "1234" is padded to "123400".
        // Unparseable values give DateTime.MinValue, which sorts first. Parsed times are UTC.
        var d = q.Get("QSO_DATE") ?? "19700101";
        var t = (q.Get("TIME_ON") ?? "0000").PadRight(6, '0');
        return DateTime.TryParseExact(d + t.Substring(0, 6), "yyyyMMddHHmmss", Inv,
                   DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var x)
            ? x : DateTime.MinValue;
    }
}
