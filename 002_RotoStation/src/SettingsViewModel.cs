using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using LogBook.Core.Localization;
using LogBook.Core.Settings;
using LogBook.Rotator;

namespace RotoStation;

/// <summary>
/// Modello di vista del dialogo Impostazioni: raccoglie i campi modificabili
/// dell'utente e li riversa in <see cref="App.Settings"/> tramite <see cref="Apply"/>.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    // ---------------------------------------------------------------
    // Backend
    // ---------------------------------------------------------------
    [ObservableProperty] private bool _simulated;
    [ObservableProperty] private bool _hamlib;
    [ObservableProperty] private RotorModel? _model;
    [ObservableProperty] private string _port = "";

    /// <summary>Porte seriali rilevate sul sistema.</summary>
    public string PortsFound { get; }

    /// <summary>Velocita disponibili (0 = predefinita; cfr. set.baudDefault).</summary>
    public IReadOnlyList<Choice<int>> Bauds { get; }

    [ObservableProperty] private Choice<int>? _baud;

    /// <summary>Valori di tragitto ammessi (opzione "Personalizzato" per i valori non previsti).</summary>
    public IReadOnlyList<Choice<string>> Travels { get; }

    [ObservableProperty] private Choice<string>? _travel;

    [ObservableProperty] private decimal? _min;
    [ObservableProperty] private decimal? _max;
    [ObservableProperty] private decimal? _offset;
    [ObservableProperty] private decimal? _udpPort;

    // ---------------------------------------------------------------
    // Elevazione
    // ---------------------------------------------------------------
    /// <summary>True se il rotore selezionato supporta l'elevazione.</summary>
    [ObservableProperty] private bool _canElevate = true;
    [ObservableProperty] private bool _elevation;
    public IReadOnlyList<Choice<double>> ElMaxes { get; }
    [ObservableProperty] private Choice<double>? _elMax;

    // ---------------------------------------------------------------
    // Aspetto e lingua
    // ---------------------------------------------------------------
    /// <summary>Temi disponibili.</summary>
    public IReadOnlyList<Choice<ThemeMode>> Themes { get; }
    [ObservableProperty] private Choice<ThemeMode>? _theme;

    [ObservableProperty] private LanguageInfo? _language;

    // ---------------------------------------------------------------
    // Stato e preset
    // ---------------------------------------------------------------
    [ObservableProperty] private string _error = "";
    [ObservableProperty] private bool _modelsLoading = true;
    public ObservableCollection<RotorModel> Models { get; } = [];
    public ObservableCollection<PresetEdit> Presets { get; } = [];

    /// <summary>Lingue disponibili per il selettore Lingua.</summary>
    public IReadOnlyList<LanguageInfo> Languages { get; } = L.Loc.AvailableLanguages();

    private readonly int _modelId;
    private bool _syncing;  // evita i rimbalzi tra "range" e "tragitto"

    /// <summary>
    /// Inizializza il modello di vista con i valori correnti di <see cref="App.Settings"/>,
    /// riempie le liste derivate (velocita, tragitti, temi, preset) e avvia in background
    /// il caricamento dei modelli Hamlib.
    /// </summary>
    public SettingsViewModel()
    {
        var s = App.Settings;
        Simulated = s.Backend == RotorBackend.Simulated;
        Hamlib = !Simulated;
        // The saved model id is kept because Models fills in only after the background load.
        _modelId = s.HamlibModel;
        Port = s.Port;

        List<Choice<int>> bauds = [new Choice<int>(0, L.T("set.baudDefault"))];
        bauds.AddRange(new[] { 600, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }
            .Select(b => new Choice<int>(b, b.ToString(CultureInfo.InvariantCulture))));
        Bauds = bauds;
        // A saved baud that isn't in the list falls back to the default entry (0).
        Baud = Bauds.FirstOrDefault(b => b.Value == s.Baud) ?? Bauds[0];

        Travels =
        [
            new("nord360", L.T("set.travel.n360")),
            new("sud180", L.T("set.travel.s180")),
            new("nord450", L.T("set.travel.n450")),
            new("custom", L.T("set.travel.custom")),
        ];

        Themes =
        [
            new Choice<ThemeMode>(ThemeMode.System, L.T("set.theme.system")),
            new Choice<ThemeMode>(ThemeMode.Light, L.T("set.theme.light")),
            new Choice<ThemeMode>(ThemeMode.Dark, L.T("set.theme.dark")),
        ];

        // Min and Max are set with the guard on so they don't pick the travel; TravelFor picks it
        // afterwards from the stored pair.
        _syncing = true;  // Min/Max non devono riallineare il tragitto qui
        Min = (decimal)s.Min;
        Max = (decimal)s.Max;
        _syncing = false;
        // With the guard off, a named travel writes the same Min/Max back, and custom leaves them
        // as they are.
        Travel = TravelFor(s.Min, s.Max);

        Offset = (decimal)s.Offset;
        UdpPort = s.UdpPort;

        Elevation = s.Elevation;
        ElMaxes =
        [
            new Choice<double>(90, L.T("set.elMax90")),
            new Choice<double>(180, L.T("set.elMax180")),
        ];
        // A saved ElMax other than 90 or 180 falls back to 90.
        ElMax = ElMaxes.FirstOrDefault(m => m.Value == s.ElMax) ?? ElMaxes[0];

        // Language stays null when the current code has no match, and Apply then keeps the stored
        // language.
        Language = Languages.FirstOrDefault(l => l.Code.Equals(L.Loc.CurrentLanguage, StringComparison.OrdinalIgnoreCase));
        // This throws if the stored theme isn't one of the three listed.
        Theme = Themes.First(t => t.Value == s.Theme);

        // Preset keys follow the position: F1, F2, and so on.
        for (var i = 0; i < s.Presets.Count; i++)
            Presets.Add(new PresetEdit
            {
                Key = $"F{i + 1}",
                Name = s.Presets[i].Name,
                Bearing = (decimal)s.Presets[i].Bearing,
            });

        string[] ports;
        try { ports = [.. System.IO.Ports.SerialPort.GetPortNames().Order(StringComparer.OrdinalIgnoreCase)]; }
        catch (Exception) { ports = []; }  // piattaforme senza supporto seriale
        PortsFound = ports.Length > 0
            ? L.F("set.portsFound", string.Join(", ", ports))
            : L.T("set.noPorts");

        _ = LoadModelsAsync();  // in background: niente pausa all'apertura della finestra
    }

    /// <summary>Carica i modelli Hamlib in background e seleziona quello salvato dall'utente (con fallback).</summary>
    private async Task LoadModelsAsync()
    {
        // The model list is built off the UI thread, and models with Id 2 or lower are left out.
        foreach (var m in (await System.Threading.Tasks.Task.Run(HamlibRotator.Models)).Where(m => m.Id > 2))
            Models.Add(m);
        // If neither the saved id nor 603 is found, Model stays null, and Apply with Hamlib then
        // fails with set.noModel.
        Model = Models.FirstOrDefault(m => m.Id == _modelId) ?? Models.FirstOrDefault(m => m.Id == 603);
        ModelsLoading = false;
        if (Models.Count == 0) Error = L.T("set.noHamlib");
    }

    /// <summary>Mappa min/max sul tragitto di menu corrispondente; <c>custom</c> se non corrisponde a nessuno.</summary>
    private Choice<string> TravelFor(double min, double max) => (min, max) switch
    {
        (0, 360) => Travels[0],
        (-180, 180) => Travels[1],
        (0, 450) => Travels[2],
        _ => Travels[3],
    };

    /// <summary>Aggiorna <see cref="CanElevate"/>; se il rotore non ha elevazione, <see cref="Elevation"/> resta forzato a falso.</summary>
    private void UpdateCanElevate()
    {
        // Elevation stays allowed for the simulator and while no model is selected yet, for
        // example during loading.
        CanElevate = !Hamlib || Model == null || Model.CanElevate;
        if (!CanElevate) Elevation = false;
    }

    /// <summary>Riallinea il tragitto a min/max (ma non durante la propagazione Travel -> Min/Max).</summary>
    private void SyncTravel()
    {
        if (_syncing || Min == null || Max == null || Travels == null) return;
        _syncing = true;
        Travel = TravelFor((double)Min.Value, (double)Max.Value);
        _syncing = false;
    }

    /// <summary>
    /// Simulated and Hamlib mirror each other. The recursion stops because the generated setter
    /// doesn't raise a change when the value is already equal.
    /// </summary>
    partial void OnSimulatedChanged(bool value)
    {
        Hamlib = !value;
        UpdateCanElevate();
    }

    partial void OnHamlibChanged(bool value)
    {
        Simulated = !value;
        UpdateCanElevate();
    }

    partial void OnModelChanged(RotorModel? value) => UpdateCanElevate();

    /// <summary>Propaga il tragitto scelto su min/max (il valore "custom" lascia i campi invariati).</summary>
    partial void OnTravelChanged(Choice<string>? value)
    {
        // Without this guard, each Min/Max assignment below would call SyncTravel mid-update. For
        // example, going from sud180 to nord450, Min = 0 while Max is still 180 maps (0, 180) to
        // custom and overwrites the choice.
        if (_syncing || value == null) return;
        _syncing = true;
        switch (value.Value)
        {
            case "nord360":
                Min = 0;
                Max = 360;
                break;
            case "sud180":
                Min = -180;
                Max = 180;
                break;
            case "nord450":
                Min = 0;
                Max = 450;
                break;
        }
        _syncing = false;
    }

    partial void OnMinChanged(decimal? value) => SyncTravel();

    partial void OnMaxChanged(decimal? value) => SyncTravel();

    /// <summary>Riversa i valori dei campi su <see cref="App.Settings"/> e normalizza. Restituisce false se la validazione fallisce.</summary>
    public bool Apply()
    {
        Error = "";
        var min = (double)(Min ?? 0);
        var max = (double)(Max ?? 360);
        // The span must be 90 to 540 inclusive. For example, -180..180 gives 360 and passes, 0..45
        // gives 45 and fails, and a Min above Max gives a negative span and fails.
        if (max - min < 90 || max - min > 540)
        {
            Error = L.T("set.badTravel");
            return false;
        }
        if (Hamlib && Model == null)
        {
            Error = L.T("set.noModel");
            return false;
        }
        // i modelli 1 e 2 non richiedono una porta
        if (Hamlib && string.IsNullOrWhiteSpace(Port) && Model?.Id is not (1 or 2))
        {
            Error = L.T("set.noPort");
            return false;
        }
        var s = App.Settings;
        s.Backend = Hamlib ? RotorBackend.Hamlib : RotorBackend.Simulated;
        if (Model != null) s.HamlibModel = Model.Id;
        // The port is stored trimmed, and upper-case on Windows, so " com3 " becomes "COM3" there;
        // elsewhere ports are case-sensitive paths such as /dev/ttyUSB0 and keep their case.
        s.Port = OperatingSystem.IsWindows() ? (Port ?? "").Trim().ToUpperInvariant() : (Port ?? "").Trim();
        s.Baud = Baud?.Value ?? 0;
        s.Min = min;
        s.Max = max;
        s.Offset = (double)(Offset ?? 0);
        s.UdpPort = (int)(UdpPort ?? PstProtocol.DefaultPort);
        // Elevation is saved only if the current rotor can elevate.
        s.Elevation = Elevation && CanElevate;
        s.ElMax = ElMax?.Value ?? 90;
        s.Theme = Theme?.Value ?? ThemeMode.System;
        if (Language != null) s.Language = Language.Code;
        // Only pairs up to the shorter list are written, so presets are never added or removed
        // here.
        for (var i = 0; i < Presets.Count && i < s.Presets.Count; i++)
        {
            // A blank name becomes P plus its position, for example P3 for the third.
            s.Presets[i].Name = string.IsNullOrWhiteSpace(Presets[i].Name) ? $"P{i + 1}" : Presets[i].Name.Trim();
            s.Presets[i].Bearing = RotorMath.Normalize((double)(Presets[i].Bearing ?? 0));
        }
        // Normalize runs after every field is assigned, so it sees the complete new state.
        s.Normalize();
        return true;
    }
}
