using System.ComponentModel;
using System.Globalization;
using System.Text.Json;

namespace LogBook.Core.Localization;

/// <summary>
/// Texts by key, from one JSON catalog per language (<c>it.json</c>: <c>{"key": "text"}</c>) in
/// the shipped folder and in the user's folder, where a user's catalog wins over a shipped one of
/// the same code. A key missing from the current language falls back to English, then to the key
/// itself. A language change notifies the indexer, so bound texts follow at once.
/// </summary>
public sealed class Localizer : INotifyPropertyChanged
{
    private const string Fallback = "en";
    /// <summary>The catalog's own name for its language ("Italiano").</summary>
    private const string NameKey = "language.name";

    private readonly string[] _folders;
    private Dictionary<string, string> _texts = new();
    private Dictionary<string, string> _fallback = new();

    public Localizer(string shippedFolder, string userFolder)
    {
        _folders = [shippedFolder, userFolder];
        SetLanguage(Fallback);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string CurrentLanguage { get; private set; } = Fallback;

    public string this[string key] =>
        _texts.TryGetValue(key, out var text) || _fallback.TryGetValue(key, out text) ? text : key;

    /// <summary>The text for the key with the arguments in its {0}, {1}… places.</summary>
    public string Format(string key, params object?[]? args)
    {
        var text = this[key];
        try { return args is { Length: > 0 } ? string.Format(CultureInfo.CurrentCulture, text, args) : text; }
        catch (FormatException) { return text; }
    }

    public void SetLanguage(string code)
    {
        var catalogs = Catalogs();
        _fallback = catalogs.TryGetValue(Fallback, out var english) ? Read(english) : new();
        _texts = catalogs.TryGetValue(code, out var path) ? Read(path) : new();
        CurrentLanguage = code;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentLanguage)));
    }

    public IReadOnlyList<LanguageInfo> AvailableLanguages() =>
        Catalogs().Select(c => new LanguageInfo(c.Key, Read(c.Value).GetValueOrDefault(NameKey) ?? c.Key, c.Value))
            .OrderBy(l => l.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>Language code (the file name) to catalog path; the user's folder comes last and wins.</summary>
    private Dictionary<string, string> Catalogs()
    {
        var catalogs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var folder in _folders.Where(Directory.Exists))
            foreach (var file in Directory.GetFiles(folder, "*.json"))
                catalogs[Path.GetFileNameWithoutExtension(file)] = file;
        return catalogs;
    }

    /// <summary>An unreadable or broken catalog gives no texts, so its keys fall back.</summary>
    private static Dictionary<string, string> Read(string path)
    {
        try { return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new(); }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { return new(); }
    }
}
