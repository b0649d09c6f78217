namespace LogBook.Rotator;

/// <summary>
/// Tratto del rotore, in gradi per lo strumento. "Offset" è l'allineamento: l'azimut
/// geografico a cui punta lo zero dello strumento.
/// </summary>
public sealed record RotorLimits(
    double Min   = 0,
    double Max   = 360,
    double Offset = 0,
    double ElMin = 0,
    double ElMax = 90)
{
    /// <summary>
    /// Can exceed 360: North450 gives 450, so bearings within the first 90 degrees can be reached
    /// at two positions, such as 30 or 390.
    /// </summary>
    public double Span => Max - Min;

    // Tratti comuni: giro intero da nord, giro e un quarto da nord, e da -180 a +180.
    public static readonly RotorLimits North360 = new(Min: 0, Max: 360);
    public static readonly RotorLimits North450 = new(Min: 0, Max: 450);
    public static readonly RotorLimits South180 = new(Min: -180, Max: 180);
}
