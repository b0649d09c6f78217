namespace LogBook.Core.Settings;

/// <summary>
/// The log list's look: row coloring, font size and face, and which columns
/// are shown in what order. Stored together with the main settings.
/// </summary>
public sealed class LogViewSettings
{
    /// <summary>How the rows are coloured.</summary>
    public RowStyle RowStyle { get; set; } = RowStyle.Alternate;

    /// <summary>Row color.</summary>
    public RowColor RowColor { get; set; }

    /// <summary>Row font size.</summary>
    public double FontSize { get; set; }

    /// <summary>Row font face — empty = the skin's own.</summary>
    public string FontFamily { get; set; } = string.Empty;

    /// <summary>Columns' visibility, width (px) and order — empty = the built-in defaults.</summary>
    public List<LogColumnSetting> Columns { get; set; } = new();

    /// <summary>The row colors when <see cref="RowColor"/> is Custom (hex codes).</summary>
    public CustomRowColors Custom { get; set; } = new();
}

/// <summary>Hex color codes (<c>#RRGGBB</c>) for row coloring — backgrounds and foregrounds.</summary>
public sealed class CustomRowColors
{
    /// <summary>Normal rows.</summary>
    public string NormalBack { get; set; } = "#FFFFFF";
    /// <summary>Normal rows' text.</summary>
    public string NormalFore { get; set; } = "#141B24";
    /// <summary>Alternate rows.</summary>
    public string AlternateBack { get; set; } = "#D5EDDB";
    /// <summary>Alternate rows' text.</summary>
    public string AlternateFore { get; set; } = "#141B24";
    /// <summary>Selected row.</summary>
    public string SelectedBack { get; set; } = "#1F7A8C";
    /// <summary>Selected row's text.</summary>
    public string SelectedFore { get; set; } = "#FFFFFF";
}

/// <summary>One column's setup: which log field, visible or not, width and order.</summary>
public sealed class LogColumnSetting
{
    /// <summary>The field's name.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>Shown in the grid.</summary>
    public bool Visible { get; set; }

    /// <summary>Width in pixels.</summary>
    public double Width { get; set; }

    /// <summary>The columns' display order.</summary>
    public int Order { get; set; }
}
