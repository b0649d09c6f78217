namespace LogBook.Core.Domain;

/// <summary>
/// Per-QSO, per-service confirmation state, e.g. LoTW or QRZ.
/// </summary>
public class QsoConfirmation
{
    /// <summary>
    /// Time-ordered version 7 GUID, the same scheme as Qso.Id.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();
    /// <summary>
    /// FK to the parent Qso.
    /// </summary>
    public Guid QsoId { get; set; }
    /// <summary>
    /// Service this confirmation belongs to.
    /// </summary>
    public ConfirmationService Service { get; set; }

    /// <summary>
    /// Whether the QSO has been sent to this service.
    /// </summary>
    public QslStatus SentStatus { get; set; }
    /// <summary>
    /// Nullable and set apart from SentStatus. Nothing in this class ties the date to the status.
    /// </summary>
    public DateTime? SentDateUtc { get; set; }
    /// <summary>
    /// ADIF QSL_SENT_VIA: B(ureau), D(irect), E(lectronic).
    /// </summary>
    public string? SentVia { get; set; }

    /// <summary>
    /// Has the peer confirmed receiving. ADIF QSL_RCVD.
    /// </summary>
    public QslStatus ReceivedStatus { get; set; }
    /// <summary>
    /// Nullable and set apart from ReceivedStatus, in the same way as the sent date.
    /// </summary>
    public DateTime? ReceivedDateUtc { get; set; }
    /// <summary>
    /// ADIF QSL_RCVD_VIA.
    /// </summary>
    public string? ReceivedVia { get; set; }

    /// <summary>
    /// Identifier of the record at the service.
    /// </summary>
    public string? RemoteId { get; set; }

    public string? ResendFrom { get; set; }
}
