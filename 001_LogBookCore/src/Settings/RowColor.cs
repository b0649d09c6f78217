namespace LogBook.Core.Settings;

/// <summary>Background colour bucket of a rendered table row.</summary>
public enum RowColor { Neutral, Blue, Green, Yellow, Pink, Lavender, Custom }

/// <summary>How <see cref="RowColor"/> is distributed across the rendered rows.</summary>
public enum RowStyle { Uniform, Alternate }
