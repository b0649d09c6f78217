/*
 * View model for the main window. It turns the shared rotor service's heading, target and
 * elevation into label text. It also turns keypad entries, preset clicks and map clicks into rotor
 * turn, elevate or stop calls. The constructor subscribes to the rotor's PropertyChanged, and each
 * change re-raises only the label properties built from that rotor property. Presets mirror
 * App.Settings.Presets by position, so storing a preset writes back through the same index and
 * saves the settings.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LogBook.Rotator;

namespace RotoStation;

/// <summary>Main window: live compass + rotor facts + virtual keypad + presets.</summary>
public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Read from App on every access, so all label properties and commands work on the one shared
    /// rotor instance.
    /// </summary>
    public RotorService Rotor => App.Rotor;

    /// <summary>Live heading rounded to whole degrees.</summary>
    public string HeadingText => Rotor.Heading is { } h ? $"{Math.Round(h):000}°" : "---°";
    /// <summary>
    /// Empty rather than a placeholder when no heading is known, so the direction label simply
    /// disappears.
    /// </summary>
    public string HeadingPoint => Rotor.Heading is { } h ? RotorMath.CompassPoint(h) : "";
    public string TargetText => Rotor.Target is { } t ? $"{Math.Round(t):000}°" : "---°";
    public string TargetPoint => Rotor.Target is { } t ? RotorMath.CompassPoint(t) : "";

    // ---- Elevation / “inclination” (only where the rotor answers it) -------
    public string ElevationText => Rotor.Elevation is { } e ? $"{Math.Round(e):0}°" : "--°";
    public string ElTargetText => Rotor.ElevationTarget is { } t ? $"→ {Math.Round(t):0}°" : "";

    /// <summary>Mechanical limit for the elevation, as reported by the rotor limits.</summary>
    public double ElMax => Rotor.Limits.ElMax;

    /// <summary>Keypad steps offered, depending on the elevation limit (0/30/60/90/120/180 above 90°, else 0/15/30/45/60/90).</summary>
    public IReadOnlyList<int> ElSteps => ElMax > 90 ? [0, 30, 60, 90, 120, 180] : [0, 15, 30, 45, 60, 90];

    /// <summary>
    /// ToString(3) keeps major.minor.build; if the assembly has no version, the concatenation just
    /// leaves that part empty.
    /// </summary>
    public string Version => "RotoStation " + typeof(App).Assembly.GetName().Version?.ToString(3) + " · BRALAZO";

    public ObservableCollection<PresetItem> Presets { get; } = [];

    [ObservableProperty] private string _degrees = "";
    [ObservableProperty] private string _inputError = "";
    [ObservableProperty] private string _elDegrees = "";
    [ObservableProperty] private string _elInputError = "";

    public MainViewModel()
    {
        LoadPresets();
        Rotor.PropertyChanged += OnRotorChanged;
    }

    /// <summary>
    /// Public so the list can be rebuilt after the settings presets change; each item keeps its
    /// position i so StoreHere can find its settings entry.
    /// </summary>
    public void LoadPresets()
    {
        Presets.Clear();
        for (int i = 0; i < App.Settings.Presets.Count; i++)
            Presets.Add(new PresetItem(i, App.Settings.Presets[i]));
    }

    private void OnRotorChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Raise only what the labels show so bindings stay cheap.
        if (e.PropertyName == nameof(RotorService.Heading))
        {
            OnPropertyChanged(nameof(HeadingText));
            OnPropertyChanged(nameof(HeadingPoint));
        }
        else if (e.PropertyName == nameof(RotorService.Target))
        {
            OnPropertyChanged(nameof(TargetText));
            OnPropertyChanged(nameof(TargetPoint));
        }
        else if (e.PropertyName == nameof(RotorService.Elevation))
            OnPropertyChanged(nameof(ElevationText));
        else if (e.PropertyName == nameof(RotorService.ElevationTarget))
            OnPropertyChanged(nameof(ElTargetText));
        else if (e.PropertyName == nameof(RotorService.Limits))
        {
            // Limits changed — re-draw the mechanical labels.
            OnPropertyChanged(nameof(ElMax));
            OnPropertyChanged(nameof(ElSteps));
        }
    }

    [RelayCommand]
    private async Task GoAsync()
    {
        // Trims, drops a trailing degree sign and treats a comma as the decimal point before an
        // invariant parse, so "123,5°" becomes 123.5; anything unparsable or outside 0–360
        // inclusive shows the localized error and sends nothing.
        if (!double.TryParse((Degrees ?? "").Trim().TrimEnd('°').Replace(',', '.'),
                             NumberStyles.Float, CultureInfo.InvariantCulture, out var b) || b < 0 || b > 360)
        {
            InputError = L.T("main.badDegrees");
            return;
        }
        // Cleared before the await so an earlier error message disappears as soon as valid input
        // is sent.
        InputError = "";
        await Rotor.TurnToAsync(b, L.T("cmd.keyboard"));
    }

    /// <summary>For the map: turn to a clicked station's bearing.</summary>
    public Task TurnAsync(double bearing, string source) => Rotor.TurnToAsync(bearing, source);

    /// <summary>For the map: set a clicked station's elevation angle.</summary>
    public Task ElevateAsync(double elevation, string source) => Rotor.ElevateToAsync(elevation, source);

    // ---- Elevation --------------------------------------------------------

    [RelayCommand]
    private async Task GoElAsync()
    {
        // Same parsing as GoAsync, but the upper bound is ElMax from the rotor limits, and that
        // limit is also passed into the error message.
        if (!double.TryParse((ElDegrees ?? "").Trim().TrimEnd('°').Replace(',', '.'),
                             NumberStyles.Float, CultureInfo.InvariantCulture, out var e) || e < 0 || e > ElMax)
        {
            ElInputError = L.F("main.badElevation", ElMax);
            return;
        }
        ElInputError = "";
        await Rotor.ElevateToAsync(e, L.T("cmd.keyboard"));
    }

    /// <summary>
    /// Step values from ElSteps are sent unchanged, with no range check here.
    /// </summary>
    [RelayCommand]
    private Task ElStepAsync(int el) => Rotor.ElevateToAsync(el, L.T("cmd.keyboard"));

    /// <summary>Nudge the elevation target by the given number of degrees.</summary>
    public Task NudgeElevationAsync(double delta)
    {
        // Does nothing when the rotor reports no elevation axis.
        if (!Rotor.HasElevation) return Task.CompletedTask;
        // Nudges from the pending target first, then the measured elevation, then 0. For example,
        // target 30 with delta 5 gives 35, and 88 with delta 5 under ElMax 90 is clamped to 90.
        var cur = Rotor.ElevationTarget ?? Rotor.Elevation ?? 0;
        return Rotor.ElevateToAsync(Math.Clamp(cur + delta, 0, ElMax), L.T("cmd.keyboard"));
    }

    [RelayCommand]
    private Task PresetAsync(PresetItem p) => Rotor.TurnToAsync(p.Bearing, p.Name);

    [RelayCommand]
    private Task ReverseAsync()
    {
        // Reverses from the pending target if there is one, otherwise from the live heading; with
        // neither known, nothing is sent.
        if ((Rotor.Target ?? Rotor.Heading) is not { } b) return Task.CompletedTask;
        return Rotor.TurnToAsync(RotorMath.Opposite(b), L.T("main.reverse"));
    }

    [RelayCommand]
    private Task StopAsync() => Rotor.StopAsync(L.T("cmd.keyboard"));

    [RelayCommand]
    private void StoreHere(PresetItem p)
    {
        // Does nothing without a known heading; 123.6 is stored as 124 on both the item and the
        // matching settings entry, and then the settings are saved.
        if (Rotor.Heading is not { } h) return;
        p.Bearing = Math.Round(h);
        App.Settings.Presets[p.Index].Bearing = p.Bearing;
        SettingsStore.Save(App.Settings);
    }
}
