using CommunityToolkit.Mvvm.ComponentModel;

namespace RotoStation;

/// <summary>
/// Riga dell editor preset.
/// </summary>
public sealed partial class PresetEdit : ObservableObject
{
    /// <summary>
    /// Key is fixed at creation; Name and Bearing notify on change.
    /// </summary>
    public string Key { get; init; } = "";
    [ObservableProperty] private string _name = "";
    /// <summary>Gradi decimali.</summary>
    [ObservableProperty] private decimal? _bearing;
}
