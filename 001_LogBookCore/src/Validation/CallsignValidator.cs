using System.Text.RegularExpressions;

namespace LogBook.Core.Validation;

/// <summary>
/// Validazione e normalizzazione dell'indicativo (callsign) radioamatoriale.
/// </summary>
/// <remarks>
/// Questa classe valida la sola <b>sintassi</b>: dice se un indicativo <i>può esistere</i>
/// come nominativo, non se esista davvero.
/// </remarks>
public static partial class CallsignValidator
{
    // Lunghezza ammessa: da 3 a 20 caratteri dopo la normalizzazione.
    //
    // Forma: [prefisso/]<base-call>[/suffisso]
    //   - prefisso opzionale: alfanumerico 1-4
    //   - suffisso opzionale: alfanumerico 1-4, tipicamente /P /M /MM /QRP /A
    //   - parte centrale: base-call
    //
    // Base-call: prefisso in una delle tre forme
    //   [A-Z]{1,2}       una o due lettere
    //   [A-Z][0-9]       lettera + cifra
    //   [0-9][A-Z]{1,2}  cifra + una o due lettere
    // Poi [0-9]{1,4} (cifre) e [A-Z]{1,5} (suffisso personale).
    //
    // Esempi invalidi: "BAD BAD" (spazio), "QRZ?" (carattere punteggiatura),
    //                  indicativo seguito da "+" (segno non ammesso)
    [GeneratedRegex(@"^(?:[A-Z0-9]{1,4}/)?(?:[A-Z]{1,2}|[A-Z][0-9]|[0-9][A-Z]{1,2})[0-9]{1,4}[A-Z]{1,5}(?:/[A-Z0-9]{1,4})?$")]
    private static partial Regex CallsignRegex();

    /// <summary>
    /// Normalizza un indicativo: rimuove spazi iniziali/finali e porta in maiuscolo.
    /// Le "/" interne sono preservate.
    /// </summary>
    public static string Normalize(string callsign)
        => (callsign ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>
    /// True se l'indicativo è sintatticamente valido per la rete radioamatoriale.
    /// La stringa vuota e null sono invalidi. Il metodo applica <see cref="Normalize"/>
    /// internamente, quindi accetta input in lower-case e con spazi.
    /// </summary>
    public static bool IsValid(string callsign)
    {
        // Normalize turns null into an empty string, so null reaches the length check as 0 and
        // yields false instead of throwing.
        var normalized = Normalize(callsign);
        int len = normalized.Length;
        // The pattern alone matches 3 to 22 characters (prefix 5, base call up to 12, suffix 5),
        // so the 20 limit rejects some strings the regex accepts.
        return len >= 3 && len <= 20 && CallsignRegex().IsMatch(normalized);
    }
}
