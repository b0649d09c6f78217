namespace LogBook.Core.Localization;

/// <summary>A selectable language: ISO code, display name and the catalog file path.</summary>
public sealed record LanguageInfo(string Code, string Name, string FilePath);
