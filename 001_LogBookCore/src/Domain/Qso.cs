namespace LogBook.Core.Domain;

/// <summary>
/// A QSO. Mirrors the denormalized shape of ADIF records since it is the
/// most natural shape for logging data
/// </summary>
public class Qso
{
    /// <summary>
    /// Stable identity, assigned on creation and persisted.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();
    /// <summary>
    /// FK to StationProfiles.Id; nullable.
    /// </summary>
    public Guid? StationProfileId { get; set; }
    /// <summary>
    /// Loaded alongside Qso when relevant.
    /// </summary>
    public StationProfile? StationProfile { get; set; }

    /// <summary>
    /// Worked callsign.
    /// </summary>
    public string Callsign { get; set; } = string.Empty;

    /// <summary>
    /// Time on.
    /// </summary>
    public DateTime QsoStartUtc { get; set; }
    /// <summary>
    /// Time off; nullable.
    /// </summary>
    public DateTime? QsoEndUtc { get; set; }

    /// <summary>
    /// Transmit frequency in hertz.
    /// </summary>
    public long FrequencyHz { get; set; }
    /// <summary>
    /// Receive frequency in hertz. Set when it differs from the transmit
    /// frequency (split operating, cross-band, satellites).
    /// </summary>
    public long? FrequencyRxHz { get; set; }
    /// <summary>
    /// Band name, e.g. "20m", "2m", "23cm".
    /// </summary>
    public string Band { get; set; } = string.Empty;
    /// <summary>
    /// Receive band (ADIF BAND_RX).
    /// </summary>
    public string? BandRx { get; set; }

    /// <summary>
    /// MODE, e.g. "CW", "SSB".
    /// </summary>
    public string Mode { get; set; } = string.Empty;
    /// <summary>
    /// Narrower-than-mode detail, e.g. "USB"
    /// </summary>
    public string? Submode { get; set; }
    /// <summary>
    /// Sent RST
    /// </summary>
    public string? RstSent { get; set; }
    /// <summary>
    /// Received RST
    /// </summary>
    public string? RstRcvd { get; set; }
    
    /// <summary>
    /// Transmitted power in watts.
    /// </summary>
    public double? TxPowerW { get; set; }
    
    /// <summary>
    /// These fields for the worked station are optional and start null. Callsign, Band, Mode and
    /// StationCallsign start as empty strings, so they are never null on a new instance.
    /// </summary>
    public string? Name { get; set; }
    public string? Qth { get; set; }
    /// <summary>
    /// This is the worked station's locator. MyGridsquare holds the logging station's own.
    /// </summary>
    public string? Gridsquare { get; set; }
    /// <summary>
    /// This is stored as text next to Dxcc, and nothing in this class keeps the two in step.
    /// </summary>
    public string? Country { get; set; }
    public int? Dxcc { get; set; }
    /// <summary>
    /// Zones are kept apart from Dxcc because one entity can span several zones, as the
    /// prefix-level and ClubLog zone overrides show.
    /// </summary>
    public int? CqZone { get; set; }
    public int? ItuZone { get; set; }
    /// <summary>
    /// Continent code, e.g. "NA", "AS".
    /// </summary>
    public string? Continent { get; set; }
    public string? State { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// A single free-text route for the whole QSO. The per-service sent and received routes are in
    /// QsoConfirmation.
    /// </summary>
    public string? QslVia { get; set; }

    /// <summary>
    /// ADIF OPERATOR.
    /// </summary>
    public string? Operator { get; set; }
    /// <summary>
    /// Logging station's callsign (ADIF STATION_CALLSIGN), e.g. a club,
    /// special event or contest call.
    /// </summary>
    public string StationCallsign { get; set; } = string.Empty;
    /// <summary>
    /// Own grid square (ADIF MY_GRIDSQUARE).
    /// </summary>
    public string? MyGridsquare { get; set; }
    /// <summary>
    /// ADIF CONTEST_ID.
    /// </summary>
    public string? ContestId { get; set; }
    /// <summary>
    /// Received exchange as transmitted, e.g. serial, zone, grid
    /// </summary>
    public string? SrxString { get; set; }
    /// <summary>
    /// Sent exchange
    /// </summary>
    public string? StxString { get; set; }

    /// <summary>
    /// ADIF PROP_MODE.
    /// </summary>
    public string? PropMode { get; set; }
    /// <summary>
    /// Satellite name, e.g. "SO-50", "AO-95". Null otherwise.
    /// </summary>
    public string? SatName { get; set; }
    /// <summary>
    /// Satellite mode, e.g. "V/U", "U/V". Null for non-satellite QSOs.
    /// </summary>
    public string? SatMode { get; set; }
    /// <summary>
    /// Free-form comment (ADIF COMMENT).
    /// </summary>
    public string? Comment { get; set; }
    /// <summary>
    /// Free-form operator notes (ADIF NOTES).
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Unknown/non-standard ADIF fields preserved verbatim as a JSON object
    /// so round trips are lossless. Null when the record had none.
    /// </summary>
    public string? ExtraFieldsJson { get; set; }

    /// <summary>
    /// Creation time (UTC).
    /// </summary>
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Last modification time (UTC).
    /// </summary>
    public DateTime ModifiedUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Token for optimistic concurrency.
    /// </summary>
    public Guid RowVersion { get; set; } = Guid.NewGuid();

    /// <summary>
    /// One row per service this QSO has been/should be logged on.
    /// </summary>
    public List<QsoConfirmation> Confirmations { get; set; } = [];
    /// <summary>
    /// Award references such as POTA parks, SOTA summits or IOTA groups.
    /// </summary>
    public List<QsoReference> References { get; set; } = [];
}
