/*
 * Holds a fixed list of ADIF field names and two pure string helpers. Title turns an uppercase
 * underscore name into a spaced title, and Display reformats raw date and time values for showing.
 * Neither helper checks the field name against All, and no state is shared, so the helpers can be
 * called in any order.
 */
namespace LogBook.Core.Adif;

/// <summary>Field names of the ADIF spec we deal with, plus a display formatter.</summary>
public static class AdifFields
{
    /// <summary>
    /// Names are kept uppercase with underscores, matching the uppercase keys that AdifReader.Parse
    /// stores in each AdifRecord.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        "ADDRESS", "ADDRESS_INTL", "AGE", "ALTITUDE", "ANT_AZ", "ANT_EL", "ANT_PATH", "ARRL_SECT",
        "AWARD_GRANTED", "AWARD_SUBMITTED", "A_INDEX", "BAND", "BAND_RX", "CALL", "CHECK", "CLASS",
        "CLUBLOG_QSO_UPLOAD_DATE", "CLUBLOG_QSO_UPLOAD_STATUS", "CNTY", "COMMENT", "COMMENT_INTL",
        "CONT", "CONTACTED_OP", "CONTEST_ID", "COUNTRY", "COUNTRY_INTL", "CQZ", "CREDIT_GRANTED",
        "CREDIT_SUBMITTED", "DARC_DOK", "DISTANCE", "DXCC", "EMAIL", "EQ_CALL", "EQSL_QSLRDATE",
        "EQSL_QSLSDATE", "EQSL_QSL_RCVD", "EQSL_QSL_SENT", "FISTS", "FISTS_CC", "FORCE_INIT",
        "FREQ", "FREQ_RX", "GRIDSQUARE", "GRIDSQUARE_EXT", "GUEST_OP", "HAMLOGEU_QSO_UPLOAD_DATE",
        "HAMLOGEU_QSO_UPLOAD_STATUS", "HAMQTH_QSO_UPLOAD_DATE", "HAMQTH_QSO_UPLOAD_STATUS",
        "HRDLOG_QSO_UPLOAD_DATE", "HRDLOG_QSO_UPLOAD_STATUS", "IOTA",
        "IOTA_ISLAND_ID", "ITUZ", "K_INDEX", "LAT", "LON", "LOTW_QSLRDATE", "LOTW_QSLSDATE",
        "LOTW_QSL_RCVD", "LOTW_QSL_SENT", "MAX_BURSTS", "MODE", "MS_SHOWER", "MY_ALTITUDE",
        "MY_ANTENNA", "MY_ANTENNA_INTL", "MY_ARRL_SECT", "MY_CITY", "MY_CITY_INTL", "MY_CNTY",
        "MY_COUNTRY", "MY_COUNTRY_INTL", "MY_CQ_ZONE", "MY_DXCC", "MY_FISTS", "MY_GRIDSQUARE",
        "MY_GRIDSQUARE_EXT", "MY_IOTA", "MY_IOTA_ISLAND_ID", "MY_ITU_ZONE", "MY_LAT", "MY_LON",
        "MY_NAME", "MY_NAME_INTL", "MY_POSTAL_CODE", "MY_POSTAL_CODE_INTL", "MY_POTA_REF", "MY_RIG",
        "MY_RIG_INTL", "MY_SIG", "MY_SIG_INTL", "MY_SIG_INFO", "MY_SIG_INFO_INTL", "MY_SOTA_REF",
        "MY_STATE", "MY_STREET", "MY_STREET_INTL", "MY_USACA_COUNTIES", "MY_VUCC_GRIDS", "MY_WWFF_REF", "NAME",
        "NAME_INTL", "NOTES", "NOTES_INTL", "NR_BURSTS", "NR_PINGS", "OPERATOR",
        "OWNER_CALLSIGN", "PFX", "POTA_REF", "PRECEDENCE", "PROP_MODE", "PUBLIC_KEY",
        "QRZCOM_QSO_DOWNLOAD_DATE", "QRZCOM_QSO_DOWNLOAD_STATUS", "QRZCOM_QSO_UPLOAD_DATE",
        "QRZCOM_QSO_UPLOAD_STATUS", "QSLMSG", "QSLMSG_INTL", "QSLMSG_RCVD", "QSLRDATE", "QSLSDATE",
        "QSL_RCVD", "QSL_RCVD_VIA", "QSL_SENT", "QSL_SENT_VIA", "QSL_VIA", "QSO_COMPLETE",
        "QSO_DATE", "QSO_DATE_OFF", "QSO_RANDOM", "QTH", "QTH_INTL", "REGION", "RIG", "RIG_INTL",
        "RST_RCVD", "RST_SENT", "RX_PWR", "SAT_MODE", "SAT_NAME", "SFI", "SIG", "SIG_INTL", "SIG_INFO", "SIG_INFO_INTL",
        "SILENT_KEY", "SKCC", "SOTA_REF", "SRX", "SRX_STRING", "STATE", "STATION_CALLSIGN", "STX",
        "STX_STRING", "SUBMODE", "SWL", "TEN_TEN", "TIME_OFF", "TIME_ON", "TX_PWR", "UKSMG",
        "USACA_COUNTIES", "VE_PROV", "VUCC_GRIDS", "WEB", "WWFF_REF",
    ];

    /// <summary>Display title: splits on '_', first letter kept, remainder lower. SRX_STRING → "Srx String".</summary>
    public static string Title(string field) =>
        string.Join(' ', field.Split('_', StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.Length <= 1 ? w : w[0] + w[1..].ToLowerInvariant()));

    /// <summary>Presentation of raw ADIF values: dates YYYYMMDD→YYYY-MM-DD, times HHMM/HHMMSS→HH:MM/HH:MM:SS; anything else as-is.</summary>
    public static string Display(string field, string value)
    {
        // Any name ending in "DATE" is treated as a date, which covers QSO_DATE and the
        // *_UPLOAD_DATE fields; QSO_DATE_OFF does not end that way and needs its own name check.
        if (field.EndsWith("DATE", StringComparison.Ordinal) || field is "QSO_DATE_OFF" or "QSLRDATE" or "QSLSDATE")
        {
            // Only exactly eight ASCII digits are reformatted; blanks, shorter values or values
            // already containing '-' come back unchanged.
            if (value.Length != 8 || !value.All(char.IsAsciiDigit)) return value;
            // Cuts the digits 4+2+2 into year, month and day, joined by '-'.
            return $"{value[..4]}-{value[4..6]}-{value[6..]}";
        }

        // Only TIME_ON and TIME_OFF are treated as times; for them a non-digit value or a length
        // other than 4 or 6 falls through to the final return unchanged.
        if (field is "TIME_ON" or "TIME_OFF")
        {
            // For example, "1405" becomes "14:05" and "140530" becomes "14:05:30".
            if (value.All(char.IsAsciiDigit))
                return value.Length switch
                {
                    4 => value[..2] + ":" + value[2..],
                    6 => $"{value[..2]}:{value[2..4]}:{value[4..]}",
                    _ => value,
                };
        }

        // Every other field is returned exactly as stored, with no trimming.
        return value;
    }
}
