namespace LogBook.Core.Domain;

/// <summary>Confirmation service tracked per QSO.</summary>
public enum ConfirmationService
{
    /// <summary>Paper QSL card.</summary>
    PaperQsl,
    /// <summary>eQSL.</summary>
    Eqsl,
    /// <summary>Logbook of The World (ARRL).</summary>
    Lotw,
    /// <summary>QRZ.com logbook.</summary>
    QrzCom,
    /// <summary>HamQTH.</summary>
    HamQth,
    /// <summary>HRD Online log.</summary>
    HrdLog,
    /// <summary>Club Log.</summary>
    ClubLog,
}
