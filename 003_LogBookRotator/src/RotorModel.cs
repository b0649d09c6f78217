namespace LogBook.Rotator;

/// <summary>Rotore descritto dal catalogo Hamlib (manufacturer, nome, id numerico).</summary>
public sealed record RotorModel(int Id, string Manufacturer, string Name, int Type = 0)
{
    /// <summary>"Yaesu G-5500".</summary>
    public string Display => $"{Manufacturer} {Name}";

    /// <summary>Supporta anche l'elevazione.</summary>
    public bool CanElevate => Type == 0 || (Type & 4) != 0;

    /// <summary>
    /// ToString returns Display, so any text rendering of a model shows manufacturer and name.
    /// </summary>
    public override string ToString() => Display;
}
