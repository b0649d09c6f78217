using LogBook.Core.Domain;

namespace LogBook.Core.Stats;

/// <summary>
/// Un QSO lavorato, nella forma minima che serve ai calcoli di <see cref="WorkedStats"/>.
/// Indipendente dal domain model del Log: i chiamanti mappano le proprie entità a
/// questo record.
/// </summary>
/// <param name="Confirmed">
/// I service presso cui il QSO è confermato.
/// </param>
public sealed record WorkedQso(
    string Callsign,
    string? Band,
    string? Mode,
    string? Grid,
    IReadOnlySet<ConfirmationService> Confirmed);
