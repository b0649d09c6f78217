/*
 * Wraps a Preset as a bindable row that copies its name and bearing, and shows them with an F-key
 * label and rounded bearing text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RotoStation;

/// <summary>One function key's preset: a name and a bearing.</summary>
public sealed partial class PresetItem : ObservableObject
{
    public PresetItem(int index, Preset preset)
    {
        Index = index;
        _name = preset.Name;
        _bearing = preset.Bearing;
    }

    public int Index { get; }
    /// <summary>
    /// Index 0 gives F1.
    /// </summary>
    public string Key => $"F{Index + 1}";

    [ObservableProperty] private string _name;

    [ObservableProperty] private double _bearing;

    /// <summary>
    /// BearingText is computed, so it needs its own change notification.
    /// </summary>
    partial void OnBearingChanged(double value) => OnPropertyChanged(nameof(BearingText));

    /// <summary>
    /// Math.Round rounds halves to even, so 122.5 shows as 122°.
    /// </summary>
    public string BearingText => $"{Math.Round(Bearing):0}°";
}
