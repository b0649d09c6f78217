/*
 * Connects the window's controls and keyboard to the view model, which does the rotor work.
 * Compass and elevation-arc picks, Enter in either degree box and tunnelled global keys each start
 * a move, a stop or a preset. The Topmost toggle and the window's position and size are written to
 * App.Settings and saved through SettingsStore. Saved bounds are applied in the constructor before
 * the window opens and are stored again when it closes. When Program raises ActivateRequested, the
 * window is restored and focused on the UI thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace RotoStation;

public partial class MainWindow : Window
{
    /// <summary>
    /// Set before InitializeComponent and then used as the DataContext, so every handler below
    /// calls this one instance.
    /// </summary>
    private readonly MainViewModel _vm;

    public MainWindow()
    {
        _vm = new MainViewModel();
        InitializeComponent();
        DataContext = _vm;

        // Compass / elevation-arc picks turn directly, labelled with the control they came from.
        Compass.BearingPicked += b => _ = _vm.TurnAsync(b, L.T("cmd.compass"));
        ElArc.ElevationPicked += el => _ = _vm.ElevateAsync(el, L.T("cmd.elArc"));

        // Enter in elevation box = elevate.
        ElDegreesBox.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Enter) { e.Handled = true; await _vm.GoElCommand.ExecuteAsync(null); }
        };

        SettingsButton.Click += async (_, _) => await OpenSettingsAsync();

        // Toggle and window take the stored value before the change handler is attached, so this
        // first assignment does not trigger a save.
        TopmostButton.IsChecked = Topmost = App.Settings.Topmost;
        TopmostButton.IsCheckedChanged += (_, _) =>
        {
            Topmost = App.Settings.Topmost = TopmostButton.IsChecked ?? false;
            SettingsStore.Save(App.Settings);
        };

        DegreesBox.KeyDown += async (_, e) =>
        {
            if (e.Key == Key.Enter) { e.Handled = true; await _vm.GoCommand.ExecuteAsync(null); }
        };

        // Global shortcuts, tunnelled so they win over focused controls.
        AddHandler(KeyDownEvent, OnKeyDownTunnel, RoutingStrategies.Tunnel);

        RestoreBounds();
        Closing += (_, _) => SaveBounds();

        // Single-instance: a second launch focuses this window.
        Program.ActivateRequested += () => Dispatcher.UIThread.Post(() =>
        {
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
        });
    }

    private void OnKeyDownTunnel(object? sender, KeyEventArgs e)
    {
        // Space stops the rotor only outside text boxes, so a space can still be typed there.
        // Escape stops it everywhere.
        var inText = e.Source is TextBox;
        if (e.Key == Key.Escape || (e.Key == Key.Space && !inText))
        {
            e.Handled = true;
            _vm.StopCommand.ExecuteAsync(null);
            return;
        }
        // PageUp/PageDown nudge elevation by 5° outside text boxes when an elevation axis exists.
        if ((e.Key == Key.PageUp || e.Key == Key.PageDown)
            && !inText && _vm.Rotor.HasElevation)
        {
            e.Handled = true;
            _ = _vm.NudgeElevationAsync(e.Key == Key.PageUp ? 5 : -5);
            return;
        }
        // F1 to F8 map to preset indices 0 to 7, so F3 gives 2. A key past the preset count is
        // left unhandled.
        if (e.Key is >= Key.F1 and <= Key.F8 && e.KeyModifiers == KeyModifiers.None)
        {
            var i = (int)e.Key - (int)Key.F1;
            if (i < _vm.Presets.Count)
            {
                e.Handled = true;
                _vm.PresetCommand.ExecuteAsync(_vm.Presets[i]);
            }
        }
    }

    private async Task OpenSettingsAsync()
    {
        var dlg = new SettingsWindow();
        var saved = await dlg.ShowDialog<bool>(this);
        if (!saved) return;
        _vm.LoadPresets();
    }

    private void RestoreBounds()
    {
        var parts = App.Settings.WindowBounds.Split(',');
        // Expects "x,y,width,height" as four invariant-culture integers. Any other text keeps the
        // default startup placement.
        if (parts.Length != 4 || !parts.All(p => int.TryParse(p, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out _))) return;
        var v = parts.Select(p => int.Parse(p, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        // Sizes under 400×300 are rejected, so "10,10,200,500" is ignored.
        if (v[2] < 400 || v[3] < 300) return;
        WindowStartupLocation = WindowStartupLocation.Manual;
        Position = new PixelPoint(v[0], v[1]);
        Width = v[2];
        Height = v[3];
        Opened += (_, _) =>
        {
            // After multi-monitor unplug the saved point may be off-screen; move it back on if so.
            if (Screens.ScreenFromPoint(Position) is null)
                Position = new PixelPoint(80, 80);
        };
    }

    private void SaveBounds()
    {
        // A maximized or minimized window keeps the bounds saved earlier.
        if (WindowState != WindowState.Normal) return;
        // Uses the comma format that RestoreBounds parses, with width and height truncated to
        // whole pixels.
        App.Settings.WindowBounds = FormattableString.Invariant($"{Position.X},{Position.Y},{(int)Width},{(int)Height}");
        SettingsStore.Save(App.Settings);
    }
}
