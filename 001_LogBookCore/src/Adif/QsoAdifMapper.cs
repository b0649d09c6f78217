/*
 * Converts ADIF QSO records into domain Qso objects and back. ToQso reads the typed fields, turns
 * the per-service QSL fields into QsoConfirmation rows using the Services table, and splits the
 * reference fields into QsoReference rows using ReferenceFields. Any other non-blank field is kept
 * as JSON in ExtraFieldsJson. ToRecord writes those extras first and then the typed fields,
 * confirmations and references, so the typed values win on any shared key. The static constructor
 * adds the service and reference field names to Mapped, which keeps them out of the extras.
 */
using System.Globalization;
using System.Text.Json;
using LogBook.Core.Domain;

namespace LogBook.Core.Adif;

/// <summary>
/// Maps between ADIF QSO records and the domain <see cref="Qso"/> (with its
/// confirmation and reference rows). Unknown fields are preserved, so a
/// re-export does not lose anything.
/// </summary>
public static class QsoAdifMapper
{
    /// <summary>
    /// Invariant culture for all date and number text, so output such as "14.074000" never picks up
    /// a locale decimal comma.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>ADIF confirmation field triples per service.</summary>
    private sealed record ServiceFields(
        ConfirmationService Service, string Sent, string Rcvd,
        string SentDate, string? RcvdDate, string? SentVia, string? RcvdVia);

    /// <summary>
    /// One row per ConfirmationService value. Rcvd is "" rather than null when the service has no
    /// received-status field, because both mappers test Rcvd.Length. ToRecord looks rows up with
    /// First, so a service without a row here makes export throw.
    /// </summary>
    private static readonly ServiceFields[] Services =
    [
        new(ConfirmationService.PaperQsl, "QSL_SENT", "QSL_RCVD", "QSLSDATE", "QSLRDATE", "QSL_SENT_VIA", "QSL_RCVD_VIA"),
        new(ConfirmationService.Lotw,     "LOTW_QSL_SENT", "LOTW_QSL_RCVD", "LOTW_QSLSDATE", "LOTW_QSLRDATE", null, null),
        new(ConfirmationService.Eqsl,     "EQSL_QSL_SENT", "EQSL_QSL_RCVD", "EQSL_QSLSDATE", "EQSL_QSLRDATE", null, null),
        new(ConfirmationService.ClubLog,  "CLUBLOG_QSO_UPLOAD_STATUS", "", "CLUBLOG_QSO_UPLOAD_DATE", null, null, null),
        new(ConfirmationService.HrdLog,   "HRDLOG_QSO_UPLOAD_STATUS", "", "HRDLOG_QSO_UPLOAD_DATE", null, null, null),
        new(ConfirmationService.QrzCom,   "QRZCOM_QSO_UPLOAD_STATUS", "QRZCOM_QSO_DOWNLOAD_STATUS", "QRZCOM_QSO_UPLOAD_DATE", "QRZCOM_QSO_DOWNLOAD_DATE", null, null),
        new(ConfirmationService.HamQth,   "HAMQTH_QSO_UPLOAD_STATUS", "", "HAMQTH_QSO_UPLOAD_DATE", null, null, null),
    ];

    /// <summary>
    /// Maps each ADIF reference field to a program and to whether it describes the logging station
    /// (IsMine). ToRecord finds the field by the (Program, IsMine) pair, so each pair must stay
    /// unique.
    /// </summary>
    private static readonly (string Field, string Program, bool IsMine)[] ReferenceFields =
    [
        ("IOTA", "IOTA", false), ("SOTA_REF", "SOTA", false), ("POTA_REF", "POTA", false), ("WWFF_REF", "WWFF", false),
        ("MY_IOTA", "IOTA", true), ("MY_SOTA_REF", "SOTA", true), ("MY_POTA_REF", "POTA", true), ("MY_WWFF_REF", "WWFF", true),
    ];

    /// <summary>Fields consumed by the typed mapping. Everything else goes into ExtraFieldsJson.</summary>
    private static readonly HashSet<string> Mapped = new(StringComparer.OrdinalIgnoreCase)
    {
        "CALL", "QSO_DATE", "TIME_ON", "QSO_DATE_OFF", "TIME_OFF", "FREQ", "FREQ_RX", "BAND", "BAND_RX",
        "MODE", "SUBMODE", "RST_SENT", "RST_RCVD", "TX_PWR", "NAME", "QTH", "GRIDSQUARE", "COUNTRY", "DXCC", "CQZ", "ITUZ",
        "CONT", "STATE", "EMAIL", "QSL_VIA", "OPERATOR", "STATION_CALLSIGN", "OWNER_CALLSIGN", "MY_GRIDSQUARE",
        "CONTEST_ID", "SRX_STRING", "STX_STRING", "PROP_MODE", "SAT_NAME", "SAT_MODE", "COMMENT", "NOTES",
    };

    /// <summary>
    /// Static field initializers run before this body, so Services and ReferenceFields are already
    /// filled when their field names are added to Mapped.
    /// </summary>
    static QsoAdifMapper()
    {
        foreach (var s in Services)
            foreach (var f in new[] { s.Sent, s.Rcvd, s.SentDate, s.RcvdDate, s.SentVia, s.RcvdVia })
                if (!string.IsNullOrEmpty(f)) Mapped.Add(f!);
        foreach (var r in ReferenceFields) Mapped.Add(r.Field);
    }

    /// <summary>
    /// Parses one ADIF record into a <see cref="Qso"/>. Returns null when
    /// mandatory fields (CALL, QSO_DATE+TIME_ON, MODE, BAND) are missing.
    /// </summary>
    public static Qso? ToQso(AdifRecord r, string? defaultStationCallsign)
    {
        var call = r.Get("CALL")?.ToUpperInvariant();
        // A valid QSO_DATE is required, but a missing or short TIME_ON yields midnight UTC rather
        // than null.
        var start = ParseDateTime(r.Get("QSO_DATE"), r.Get("TIME_ON"));
        var mode = r.Get("MODE");
        if (call is null || start is null || mode is null) return null;

        var freqHz = ParseMHz(r.Get("FREQ"));
        // BAND is lower-cased; without it, the band is derived from FREQ. A record with neither is
        // rejected.
        var band = r.Get("BAND")?.ToLowerInvariant()
                   ?? (freqHz is { } f ? BandPlan.FromFrequency(f) : null);
        if (band is null) return null;

        var (normMode, normSub) = ModeCatalog.Normalize(mode, r.Get("SUBMODE"));

        // FrequencyHz falls back to 0 when FREQ is missing or invalid, and ToRecord then omits
        // FREQ. QSO_DATE_OFF falls back to QSO_DATE. If STATION_CALLSIGN, OWNER_CALLSIGN and
        // defaultStationCallsign are all null, ToUpperInvariant throws, so callers need a default
        // for such records.
        var q = new Qso
        {
            Callsign = call,
            QsoStartUtc = start.Value,
            QsoEndUtc = r.Get("TIME_OFF") is null ? null : ParseDateTime(r.Get("QSO_DATE_OFF") ?? r.Get("QSO_DATE"), r.Get("TIME_OFF")),
            FrequencyHz = freqHz ?? 0,
            FrequencyRxHz = ParseMHz(r.Get("FREQ_RX")),
            Band = band,
            BandRx = r.Get("BAND_RX")?.ToLowerInvariant(),
            Mode = normMode,
            Submode = normSub,
            RstSent = r.Get("RST_SENT"),
            RstRcvd = r.Get("RST_RCVD"),
            TxPowerW = ParseDouble(r.Get("TX_PWR")),
            Name = r.Get("NAME"),
            Qth = r.Get("QTH"),
            Gridsquare = r.Get("GRIDSQUARE")?.ToUpperInvariant(),
            Country = r.Get("COUNTRY"),
            Dxcc = ParseInt(r.Get("DXCC")),
            CqZone = ParseInt(r.Get("CQZ")),
            ItuZone = ParseInt(r.Get("ITUZ")),
            Continent = r.Get("CONT")?.ToUpperInvariant(),
            State = r.Get("STATE"),
            Email = r.Get("EMAIL"),
            QslVia = r.Get("QSL_VIA"),
            Operator = r.Get("OPERATOR")?.ToUpperInvariant(),
            StationCallsign = (r.Get("STATION_CALLSIGN") ?? r.Get("OWNER_CALLSIGN") ?? defaultStationCallsign)!.ToUpperInvariant(),
            MyGridsquare = r.Get("MY_GRIDSQUARE")?.ToUpperInvariant(),
            ContestId = r.Get("CONTEST_ID"),
            SrxString = r.Get("SRX_STRING"),
            StxString = r.Get("STX_STRING"),
            PropMode = r.Get("PROP_MODE"),
            SatName = r.Get("SAT_NAME"),
            SatMode = r.Get("SAT_MODE"),
            Comment = r.Get("COMMENT"),
            Notes = r.Get("NOTES"),
        };

        // Confirmation services: only create rows where there is something to say.
        foreach (var s in Services)
        {
            var sent = ParseStatus(r.Get(s.Sent));
            // A service with no received-status field always records No for the received
            // direction.
            var rcvd = s.Rcvd.Length > 0 ? ParseStatus(r.Get(s.Rcvd)) : QslStatus.No;
            // Dates are parsed with no time, so a valid one becomes midnight UTC and an invalid
            // one becomes null.
            var sentDate = ParseDateTime(s.SentDate is null ? null : r.Get(s.SentDate), null);
            var rcvdDate = ParseDateTime(s.RcvdDate is null ? null : r.Get(s.RcvdDate), null);
            // A row is skipped only when both statuses are No and both dates are null. Via values
            // alone never create a row.
            if (sent == QslStatus.No && rcvd == QslStatus.No && sentDate is null && rcvdDate is null) continue;
            q.Confirmations.Add(new QsoConfirmation
            {
                QsoId = q.Id,
                Service = s.Service,
                SentStatus = sent,
                ReceivedStatus = rcvd,
                SentDateUtc = sentDate,
                ReceivedDateUtc = rcvdDate,
                SentVia = s.SentVia is not null ? r.Get(s.SentVia) : null,
                ReceivedVia = s.RcvdVia is not null ? r.Get(s.RcvdVia) : null,
            });
        }

        // Other activities (a station can have several SOTA/POTA/WWFF refs, etc.).
        foreach (var (field, program, isMine) in ReferenceFields)
        {
            var v = r.Get(field);
            if (v is null) continue;
            // Comma-separated values give one row each, trimmed and upper-cased: "k-0001, K-0002"
            // becomes "K-0001" and "K-0002".
            foreach (var part in v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                q.References.Add(new QsoReference
                {
                    QsoId = q.Id, Program = program, Reference = part.ToUpperInvariant(), IsMine = isMine,
                });
        }

        // Preserve everything we did not map as-is (round-trip guarantee).
        var extra = r.Where(kv => !Mapped.Contains(kv.Key) && !string.IsNullOrWhiteSpace(kv.Value))
            .ToDictionary(kv => kv.Key.ToUpperInvariant(), kv => kv.Value);
        // Extra keys are upper-cased and blank values are dropped. When nothing is left the JSON
        // is null, which ToRecord treats as no extras.
        q.ExtraFieldsJson = extra.Count > 0 ? JsonSerializer.Serialize(extra) : null;

        return q;
    }

    /// <summary>Creates an <see cref="AdifRecord"/> from a QSO for export.</summary>
    public static AdifRecord ToRecord(Qso q)
    {
        var r = new AdifRecord();

        if (!string.IsNullOrEmpty(q.ExtraFieldsJson))
        {
            var extra = JsonSerializer.Deserialize<Dictionary<string, string>>(q.ExtraFieldsJson) ?? new();
            // Extras go in first, so a typed field set later overwrites any extra with the same
            // key.
            foreach (var kv in extra) Set(kv.Key, kv.Value);
        }

        Set("CALL", q.Callsign);
        // Times are written with seconds (HHmmss), so a start parsed from "153045" comes back
        // unchanged.
        Set("QSO_DATE", q.QsoStartUtc.ToString("yyyyMMdd", Inv));
        Set("TIME_ON", q.QsoStartUtc.ToString("HHmmss", Inv));
        if (q.QsoEndUtc is { } end)
        {
            Set("QSO_DATE_OFF", end.ToString("yyyyMMdd", Inv));
            Set("TIME_OFF", end.ToString("HHmmss", Inv));
        }
        // Hz to MHz with six decimals: 14074000 becomes "14.074000". A FrequencyHz of 0 writes no
        // FREQ.
        if (q.FrequencyHz > 0) Set("FREQ", (q.FrequencyHz / 1_000_000m).ToString("0.000000", Inv));
        if (q.FrequencyRxHz is > 0) Set("FREQ_RX", (q.FrequencyRxHz.Value / 1_000_000m).ToString("0.000000", Inv));
        Set("BAND", q.Band);
        Set("BAND_RX", q.BandRx);
        Set("MODE", q.Mode);
        Set("SUBMODE", q.Submode);
        Set("RST_SENT", q.RstSent);
        Set("RST_RCVD", q.RstRcvd);
        if (q.TxPowerW is { } pwr) Set("TX_PWR", pwr.ToString(Inv));
        Set("NAME", q.Name);
        Set("QTH", q.Qth);
        Set("GRIDSQUARE", q.Gridsquare);
        Set("COUNTRY", q.Country);
        if (q.Dxcc is { } dxcc) Set("DXCC", dxcc.ToString(Inv));
        if (q.CqZone is { } cq) Set("CQZ", cq.ToString(Inv));
        if (q.ItuZone is { } itu) Set("ITUZ", itu.ToString(Inv));
        Set("CONT", q.Continent);
        Set("STATE", q.State);
        Set("EMAIL", q.Email);
        Set("QSL_VIA", q.QslVia);
        Set("OPERATOR", q.Operator);
        Set("STATION_CALLSIGN", q.StationCallsign);
        Set("MY_GRIDSQUARE", q.MyGridsquare);
        Set("CONTEST_ID", q.ContestId);
        Set("SRX_STRING", q.SrxString);
        Set("STX_STRING", q.StxString);
        Set("PROP_MODE", q.PropMode);
        Set("SAT_NAME", q.SatName);
        Set("SAT_MODE", q.SatMode);
        Set("COMMENT", q.Comment);
        Set("NOTES", q.Notes);

        foreach (var c in q.Confirmations)
        {
            // Throws if the confirmation's service has no row in Services.
            var s = Services.First(x => x.Service == c.Service);
            Set(s.Sent, StatusLetter(c.SentStatus));
            if (s.Rcvd.Length > 0) Set(s.Rcvd, StatusLetter(c.ReceivedStatus));
            // Only the date part is exported, so any time of day stored on a confirmation date is
            // dropped.
            if (s.SentDate is not null && c.SentDateUtc is { } sd) Set(s.SentDate, sd.ToString("yyyyMMdd", Inv));
            if (s.RcvdDate is not null && c.ReceivedDateUtc is { } rd) Set(s.RcvdDate, rd.ToString("yyyyMMdd", Inv));
            if (s.SentVia is not null) Set(s.SentVia, c.SentVia);
            if (s.RcvdVia is not null) Set(s.RcvdVia, c.ReceivedVia);
        }

        // Other activities, per program and per my/their station.
        foreach (var grp in q.References.GroupBy(x => (x.Program, x.IsMine)))
        {
            // Regroups references into one comma-joined field per program and side. An unknown
            // pair gives a default tuple whose Field is null, and that group is skipped.
            var field = ReferenceFields.FirstOrDefault(f => f.Program == grp.Key.Program && f.IsMine == grp.Key.IsMine).Field;
            if (field is not null) Set(field, string.Join(",", grp.Select(x => x.Reference)));
        }

        return r;

        void Set(string k, string? v)
        {
            // Null or whitespace values are never written and do not overwrite a value already
            // set.
            if (!string.IsNullOrWhiteSpace(v)) r[k] = v;
        }
    }

    /// <summary>
    /// No, and any status not listed, export as "N".
    /// </summary>
    private static string StatusLetter(QslStatus s) => s switch
    {
        QslStatus.Yes => "Y",
        QslStatus.Requested => "R",
        QslStatus.Queued => "Q",
        QslStatus.Ignore => "I",
        _ => "N",
    };

    /// <summary>
    /// Matching ignores case. "V" reads as Yes and "M" as Queued, so they export as "Y" and "Q".
    /// Null or unknown letters give No.
    /// </summary>
    private static QslStatus ParseStatus(string? v) => v?.ToUpperInvariant() switch
    {
        "Y" or "V" => QslStatus.Yes,
        "R" => QslStatus.Requested,
        "Q" => QslStatus.Queued,
        "M" => QslStatus.Queued,
        "I" => QslStatus.Ignore,
        _ => QslStatus.No,
    };

    public static DateTime? ParseDateTimeOrNull(string? date, string? time) => ParseDateTime(date, time);

    internal static DateTime? ParseDateTime(string? date, string? time)
    {
        // The date must be exactly eight characters in yyyyMMdd form, or the result is null.
        if (date is null || date.Length != 8 ||
            !DateTime.TryParseExact(date, "yyyyMMdd", Inv, DateTimeStyles.None, out var d))
            return null;
        var t = (time ?? "").Trim();
        int h = 0, mi = 0, s = 0;
        // Time text under four characters counts as 00:00:00. "1530" gives 15:30:00, and
        // non-digits give null.
        if (t.Length >= 4 && (!int.TryParse(t[..2], out h) || !int.TryParse(t[2..4], out mi))) return null;
        if (t.Length >= 6 && !int.TryParse(t[4..6], out s)) return null;
        // Out-of-range parts such as "2460" reject the whole value instead of rolling over to the
        // next day.
        if (h > 23 || mi > 59 || s > 59) return null;
        return DateTime.SpecifyKind(d.Date.Add(new TimeSpan(h, mi, s)), DateTimeKind.Utc);
    }

    private static long? ParseMHz(string? v)
    {
        if (!decimal.TryParse(v, NumberStyles.Float, Inv, out var mhz) || mhz <= 0) return null;
        // Rounds to the nearest hertz: "14.074" gives 14074000. Zero, negative or unparseable
        // input gives null.
        return (long)Math.Round(mhz * 1_000_000m);
    }

    /// <summary>
    /// Invariant parsing, so "14" gives 14 and text like "14a" gives null.
    /// </summary>
    private static int? ParseInt(string? v) => int.TryParse(v, NumberStyles.Integer, Inv, out var i) ? i : null;
    private static double? ParseDouble(string? v) => double.TryParse(v, NumberStyles.Float, Inv, out var d) ? d : null;
}
