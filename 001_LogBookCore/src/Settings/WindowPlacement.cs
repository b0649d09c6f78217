namespace LogBook.Core.Settings;

/// <summary>A window's position, size and maximized state.</summary>
public sealed class WindowPlacement
{
    /// <summary>Left edge.</summary>
    public int X { get; set; }

    /// <summary>Top edge.</summary>
    public int Y { get; set; }

    /// <summary>Width.</summary>
    public double Width { get; set; }

    /// <summary>Height.</summary>
    public double Height { get; set; }

    /// <summary>Maximized.</summary>
    public bool Maximized { get; set; }
}
