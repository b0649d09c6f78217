/*
 * Creates one shared Localizer from the lang-roto folder beside the executable and the user's
 * language folder, plus a XAML extension that binds text to it by key.
 */
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using LogBook.Core.Localization;

namespace RotoStation;

public static class L
{
    public static Localizer Loc { get; } = new(
        Path.Combine(AppContext.BaseDirectory, "lang-roto"),
        SettingsStore.UserLanguageFolder);

    public static string T(string key) => Loc[key];
    public static string F(string key, params object?[]? args) => Loc.Format(key, args);
}

/// <summary>XAML markup that binds to the localized text for <see cref="Key"/>.</summary>
public sealed class TExtension : MarkupExtension
{
    public TExtension(string key) => Key = key;
    public string Key { get; set; }

    /// <summary>
    /// Binds through the localizer's indexer with path [Key], one-way.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new ReflectionBinding($"[{Key}]") { Source = L.Loc, Mode = BindingMode.OneWay };
}
