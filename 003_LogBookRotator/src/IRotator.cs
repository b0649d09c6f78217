namespace LogBook.Rotator;

/// <summary>
/// Rotore di antenna visto da LogBook. Le impostazioni parlano sempre in
/// <b>gradi geografici</b> (Rosa dei Venti alla mano); <see cref="RotorMath"/>
/// porta da e verso i gradi del singolo strumento.
/// </summary>
public interface IRotator : IDisposable
{
    string Name { get; }

    /// <summary>Connessione allo strumento, da richiamare anche dopo un blocco del rotore.</summary>
    Task OpenAsync(CancellationToken ct = default);

    /// <summary>Posizione in gradi dello strumento.</summary>
    Task<double> GetPositionAsync(CancellationToken ct = default);

    /// <summary>Comanda al rotore una rotta nello stesso conto.
    /// Non aspetta l'arrivo: chi chiama decide quanto attendere.</summary>
    Task SetPositionAsync(double position, CancellationToken ct = default);

    /// <summary>Ferma la rotazione lì dov'è.</summary>
    Task StopAsync(CancellationToken ct = default);
}

/// <summary>Rotore con angolo d'innalzamento — quei pochi modelli che lo distinguono da un girello.</summary>
public interface IElevationRotator : IRotator
{
    /// <summary>
    /// Azimuth is an instrument position, like GetPositionAsync returns. RotorMath.ToBearing turns
    /// it into a compass bearing.
    /// </summary>
    Task<(double Azimuth, double Elevation)> GetAzElAsync(CancellationToken ct = default);
    /// <summary>
    /// Azimuth is an instrument position, not a bearing. RotorMath.TargetPosition gives one inside
    /// the travel limits.
    /// </summary>
    Task SetAzElAsync(double azimuth, double elevation, CancellationToken ct = default);
}
