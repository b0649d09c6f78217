namespace LogBook.Core.Domain;

/// <summary>
/// Confirmation state of one direction (sent or received) of a QSL.
/// This is the "worked / confirmed" source of truth for the core stats.
/// </summary>
public enum QslStatus
{
    /// <summary>Nothing has been done.</summary>
    No,
    /// <summary>Sent / received.</summary>
    Yes,
    /// <summary>Requested (e.g. sent to the bureau, or an eQSL incoming not yet confirmed).</summary>
    Requested,
    /// <summary>QSL prepared but not sent yet ("Queued" in Swisslog Q_Sent_Queued_E).</summary>
    Queued,
    /// <summary>Ignore (LoTW 'I', excluded, never sent).</summary>
    Ignore,
}
