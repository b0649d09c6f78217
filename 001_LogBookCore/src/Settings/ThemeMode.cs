namespace LogBook.Core.Settings;

/// <summary>Colour theme mode. <see cref="System"/> follows the OS light/dark setting.</summary>
public enum ThemeMode { System, Light, Dark }
