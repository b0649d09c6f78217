/*
 * Drives the RotoStation program end to end through the shared App.Rotor service and App.Settings,
 * mostly on Avalonia's headless platform, covering start-up, heading read-back, typed, clicked and
 * keyed commands, PST network control, the settings dialog and the language catalogs. Each UI test
 * calls Start to reset the shared settings and restart the rotor service on a free UDP port. It
 * then opens windows, polls with Until while pumping the dispatcher, and ends with Finish or
 * Rotor.Dispose so the next test begins from a stopped service. Settings, rotor and language are
 * process-wide, so tests put back what they change, such as Topmost and Language. Two tests launch
 * the real program or scan the source tree instead of using headless windows.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LogBook.Core.Settings;
using LogBook.Rotator;
using RotoStation;

namespace LogBook.Tests;

public class RotoStationTests
{
    /// <summary>
    /// The one service App itself uses; every test starts, reads and disposes it through this
    /// property, so tests cannot overlap.
    /// </summary>
    private static RotorService Rotor => App.Rotor;
    /// <summary>
    /// Saves are checked against this file, and tests delete it when they need Load to start from
    /// nothing.
    /// </summary>
    private static string SettingsFile => Path.Combine(TestApp.DataFolder, "settings.json");

    /// <summary>Fresh settings on a free UDP port, English texts, the rotor service started as App starts it.</summary>
    private static int Start(Action<RotoSettings>? change = null)
    {
        // English texts, so asserted strings such as "HEADING" and "Still" match whatever language
        // an earlier test left behind.
        L.Loc.SetLanguage("en");
        var s = App.Settings;
        s.Backend = RotorBackend.Simulated;
        s.Elevation = false;
        (s.Min, s.Max, s.Offset, s.ElMax) = (0, 360, 0, 90);
        s.Presets = RotoSettings.DefaultPresets();
        // A fresh free port keeps this start from colliding with a listener that an earlier test's
        // service may still hold.
        s.UdpPort = TestApp.FreeUdpPort();
        // Runs after the defaults and before Rotor.Start reads the settings, so a test overrides
        // only the fields it cares about.
        change?.Invoke(s);
        Rotor.Start(s);
        // Returned so that network and label assertions know which port the service listens on.
        return s.UdpPort;
    }

    /// <summary>
    /// Checks the condition every 50 ms for at most the given seconds, running queued dispatcher
    /// jobs each round because nothing else pumps the UI thread in headless tests. A timeout does
    /// not fail; the caller's asserts decide. Passing a condition that is always false is used as a
    /// plain wait that still processes UI work.
    /// </summary>
    private static async Task Until(Func<bool> condition, double seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
        // One last pump so that updates posted after the final check are applied before the caller
        // asserts.
        Dispatcher.UIThread.RunJobs();
    }

    private static async Task<MainWindow> OpenMain()
    {
        var w = new MainWindow();
        w.Show();
        // Waits for the first reading so the window shows a heading rather than its empty state.
        await Until(() => Rotor.Heading is not null);
        return w;
    }

    /// <summary>
    /// Gathers the text of visible TextBlocks only, so an error message counts only while it is
    /// actually shown. Blocks built from inlines have their Run texts joined, because their Text
    /// alone would not hold that content.
    /// </summary>
    private static IEnumerable<string> Texts(Visual root) =>
        root.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible)
            .Select(t => t.Inlines is { Count: > 0 } runs ? string.Concat(runs.OfType<Avalonia.Controls.Documents.Run>().Select(r => r.Text)) : t.Text ?? "");

    /// <summary>
    /// The null-forgiving operator means a wrong name surfaces as a null reference at first use,
    /// not here.
    /// </summary>
    private static T Named<T>(Control root, string name) where T : Control => root.FindControl<T>(name)!;

    /// <summary>
    /// The key goes to whichever control has focus, which is why tests move focus before pressing.
    /// </summary>
    private static void Key(Window w, Key key) => w.KeyPress(key, RawInputModifiers.None, PhysicalKey.None, null);

    /// <summary>
    /// Headless mouse input is raised on the window, so the point is first translated from the
    /// control's coordinates into the window's; a down then an up makes one left click.
    /// </summary>
    private static void Click(Window w, Control control, Point at)
    {
        var p = control.TranslatePoint(at, w)!.Value;
        w.MouseDown(p, MouseButton.Left);
        w.MouseUp(p, MouseButton.Left);
    }

    private static void Finish(params Window[] windows)
    {
        // Closing the windows comes first because the bounds test expects the close to write
        // WindowBounds before the service is disposed.
        foreach (var w in windows) w.Close();
        Rotor.Dispose();
    }

    // ---- R1 Start --------------------------------------------------------------------

    [Fact]
    public async Task Program_starts_once_and_serves_the_live_heading()
    {
        // A unique temporary folder keeps the launched program away from any real settings on the
        // machine.
        var data = Path.Combine(Path.GetTempPath(), "rotostation-start-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        var port = TestApp.FreeUdpPort();
        // The $$ raw string keeps the JSON braces literal while {{port}} is interpolated.
        File.WriteAllText(Path.Combine(data, "settings.json"), $$"""{ "UdpPort": {{port}} }""");
        var program = typeof(App).Assembly.Location;
        // The first argument is the executable and the rest its arguments; ROTOSTATION_DATA points
        // the launched program at the temporary data folder.
        ProcessStartInfo Launch(params string[] args)
        {
            var psi = new ProcessStartInfo(args[0], args[1..]) { RedirectStandardError = true, RedirectStandardOutput = true };
            psi.Environment["ROTOSTATION_DATA"] = data;
            return psi;
        }

        // xvfb-run -a gives the first instance a virtual X display on a free server number, since
        // it opens a real window.
        using var first = Process.Start(Launch("xvfb-run", "-a", "dotnet", program))!;
        try
        {
            using var client = new PstClient(port);
            double? heading = null;
            var end = DateTime.UtcNow.AddSeconds(60);
            // Queries every 500 ms until an answer arrives, the process exits or 60 seconds pass,
            // so a slow start-up is tolerated.
            while (heading is null && !first.HasExited && DateTime.UtcNow < end)
                heading = await client.QueryAsync(TimeSpan.FromMilliseconds(500));
            // A fresh simulated rotor reports heading 0.
            Assert.Equal(0, heading);

            // The second instance is given no display; the test expects it to notice the first one
            // and exit with code 0 within 30 seconds while the first keeps running.
            using var second = Process.Start(Launch("dotnet", program))!;
            Assert.True(second.WaitForExit(30_000));
            Assert.Equal(0, second.ExitCode);
            Assert.False(first.HasExited);
        }
        finally
        {
            // The whole tree is killed because xvfb-run starts the display server and dotnet as
            // child processes.
            first.Kill(entireProcessTree: true);
        }
    }

    [AvaloniaFact]
    public async Task Main_window_shows_the_rotor_keeps_the_pin_and_saves_its_bounds()
    {
        // The bounds string is x,y,width,height; only the size is checked after opening.
        var port = Start(s => s.WindowBounds = "120,80,800,640");
        var w = await OpenMain();
        Assert.Equal((800, 640), (w.Width, w.Height));
        var texts = Texts(w).ToList();
        Assert.Contains("HEADING", texts);
        Assert.Contains("000°", texts);
        Assert.Contains("N", texts);
        // The placeholder shown while no target is set.
        Assert.Contains("---°", texts);
        Assert.Contains("Simulated rotor", texts);
        Assert.Contains("Still", texts);
        Assert.Contains($"PST on UDP port {port}", texts);
        Assert.Contains(texts, t => t.StartsWith("RotoStation 1.0.0"));

        // Setting IsChecked directly must both raise the window and write "Topmost": true to the
        // settings file at once.
        Named<ToggleButton>(w, "TopmostButton").IsChecked = true;
        Assert.True(w.Topmost);
        Assert.Contains("\"Topmost\": true", File.ReadAllText(SettingsFile));

        // The width changes before closing, so the saved bounds must end with ",900,640".
        w.Width = 900;
        Finish(w);
        Assert.EndsWith(",900,640", App.Settings.WindowBounds);
        Assert.Contains(App.Settings.WindowBounds, File.ReadAllText(SettingsFile));
        // Reset so later windows in this process do not open on top.
        App.Settings.Topmost = false;
    }

    [AvaloniaFact]
    public void Window_bounds_too_small_or_malformed_keep_the_default_placement()
    {
        // A 300 by 200 size is rejected, and the window keeps its 760 by 600 default.
        Start(s => s.WindowBounds = "10,10,300,200");
        var small = new MainWindow();
        Assert.Equal((760, 600), (small.Width, small.Height));
        // Non-numeric parts fail to parse and also leave the default size.
        App.Settings.WindowBounds = "a,b,c,d";
        var bad = new MainWindow();
        Assert.Equal((760, 600), (bad.Width, bad.Height));
        // The windows were never shown, so only the service needs stopping.
        Rotor.Dispose();
    }

    [Fact]
    public void Settings_are_normalized_and_seeded_from_the_installer_ini()
    {
        // The ini is written beside the test binaries, and settings.json is deleted first, so Load
        // must seed from the ini.
        var ini = Path.Combine(AppContext.BaseDirectory, "rotostation.ini");
        // Italian keys; the assertion shows Lingua=IT becoming "it", the port and speed copied,
        // and Corsa=sud180 becoming a travel from -180 to 180.
        File.WriteAllLines(ini, ["[RotoStation]", "Lingua=IT", "Modello=603", "Elevazione=1", "Porta=/dev/ttyUSB0", "Velocita=9600", "Corsa=sud180"]);
        try
        {
            if (File.Exists(SettingsFile)) File.Delete(SettingsFile);
            var seeded = RotoStation.SettingsStore.Load();
            Assert.Equal(("it", RotorBackend.Hamlib, 603, true, "/dev/ttyUSB0", 9600, -180.0, 180.0),
                (seeded.Language, seeded.Backend, seeded.HamlibModel, seeded.Elevation, seeded.Port, seeded.Baud, seeded.Min, seeded.Max));
        }
        finally { File.Delete(ini); }

        // Out-of-range values: the assertion shows the one preset padded to eight with P-names
        // (the second is "P2"), a 50° travel replaced by 0 to 360, port 80 replaced by 12000,
        // offset 500 reduced to 180 and ElMax 120 reduced to 90.
        File.WriteAllText(SettingsFile, """{ "Presets": [ { "Name": "Home", "Bearing": 33 } ], "Min": 0, "Max": 50, "UdpPort": 80, "Offset": 500, "ElMax": 120 }""");
        var s = RotoStation.SettingsStore.Load();
        Assert.Equal((8, "Home", "P2"), (s.Presets.Count, s.Presets[0].Name, s.Presets[1].Name));
        Assert.Equal((0, 360, 12000, 180, 90), (s.Min, s.Max, s.UdpPort, s.Offset, s.ElMax));
        // Unparseable JSON must load defaults rather than throw.
        File.WriteAllText(SettingsFile, "{ broken");
        Assert.Equal(RotorBackend.Simulated, RotoStation.SettingsStore.Load().Backend);
        File.Delete(SettingsFile);
    }

    // ---- R2 Heading read-back ---------------------------------------------------------

    [AvaloniaFact]
    public async Task Simulated_rotor_turns_and_the_target_clears_on_arrival()
    {
        Start();
        await Until(() => Rotor.Heading is not null);
        Assert.Equal((0.0, true), (Rotor.Heading, Rotor.Connected));
        // The "test" label becomes the prefix of LastCommand, followed by the rounded bearing.
        await Rotor.TurnToAsync(6, "test");
        Assert.Equal((6.0, true, "Turning to 6°"), (Rotor.Target, Rotor.Moving, Rotor.Status));
        Assert.StartsWith("test: 6° at ", Rotor.LastCommand);
        // The target is cleared once the rotor arrives, which is what ends this wait.
        await Until(() => Rotor.Target is null);
        // Within 1.5° counts as arrived.
        Assert.InRange(Rotor.Heading!.Value, 4.5, 6);
        Assert.Equal((false, "Still", false), (Rotor.Moving, Rotor.Status, Rotor.StatusIsError));
        Rotor.Dispose();
    }

    [AvaloniaFact]
    public async Task A_stalled_rotor_drops_its_target()
    {
        Start();
        await Until(() => Rotor.Heading is not null);
        await Rotor.TurnToAsync(180);
        // 300 ms lets the simulated rotor start moving before it is stopped.
        await Task.Delay(300);
        // The antenna stops on its own, short of the target.
        var rotor = (IRotator)typeof(RotorService).GetField("_rotor", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Rotor)!;
        await rotor.StopAsync();
        await Until(() => Rotor.Target is null);
        Assert.Null(Rotor.Target);
        // Only a short turn happened, so the heading stays between 0 and 30.
        Assert.InRange(Rotor.Heading!.Value, 0, 30);
        Rotor.Dispose();
    }

    [AvaloniaFact]
    public async Task Hamlib_backend_turns_the_dummy_rotor_and_shows_an_open_failure()
    {
        // Hamlib model 1 with an empty port; the turn must end within 1.5° of 15.
        Start(s => { s.Backend = RotorBackend.Hamlib; s.HamlibModel = 1; s.Port = ""; });
        await Until(() => Rotor.Heading is not null);
        Assert.StartsWith("Hamlib", Rotor.RotorName);
        await Rotor.TurnToAsync(15);
        await Until(() => Rotor.Target is null);
        Assert.InRange(Rotor.Heading!.Value, 13.5, 16.5);

        // Calling Start again restarts the service with the new settings without a Dispose in
        // between.
        Start(s => { s.Backend = RotorBackend.Hamlib; s.HamlibModel = 603; s.Port = "/dev/no-such-rotor"; });
        await Until(() => Rotor.StatusIsError);
        // The port and Hamlib's one-line error text, without its debug history.
        Assert.Equal("Cannot open the rotor: /dev/no-such-rotor: IO error", Rotor.Status);
        Assert.False(Rotor.Connected);

        // A port that opens but whose rotor never answers: the read failure shows, and the rotor is opened again.
        var (master, port) = TestApp.OpenPty();
        try
        {
            Start(s => { s.Backend = RotorBackend.Hamlib; s.HamlibModel = 603; s.Port = port; });
            await Until(() => Rotor.Connected);
            await Until(() => Rotor.StatusIsError);
            Assert.Equal(("Cannot read the rotor: Communication timed out", false), (Rotor.Status, Rotor.Connected));
            await Until(() => Rotor.Connected);
            // After the reopen exactly one descriptor is open on the port, so the failed attempt's
            // handle was closed first.
            Assert.Equal((true, 1), (Rotor.Connected, TestApp.OpenDescriptors(port)));
        }
        finally { Rotor.Dispose(); TestApp.close(master); }
    }

    // ---- R3 Typed bearing, R6 Reverse, R7 Stop ---------------------------------------

    [AvaloniaFact]
    public async Task Typed_bearing_turns_and_bad_input_shows_the_error()
    {
        Start();
        var w = await OpenMain();
        var box = Named<TextBox>(w, "DegreesBox");
        box.Focus();
        // Surrounding spaces, a comma decimal and a degree sign are all accepted and yield 45.5.
        box.Text = " 45,5° ";
        Key(w, Avalonia.Input.Key.Enter);
        await Until(() => Rotor.Target is not null);
        Assert.Equal(45.5, Rotor.Target);
        // LastCommand shows the bearing rounded, so 45.5 appears as 46.
        Assert.StartsWith("keyboard: 46° at ", Rotor.LastCommand);

        foreach (var bad in new[] { "361", "-1", "north" })
        {
            box.Text = bad;
            Key(w, Avalonia.Input.Key.Enter);
            // A 0.1 second pump gives the error text time to appear.
            await Until(() => false, 0.1);
            Assert.Contains("Enter a bearing from 0 to 360.", Texts(w));
        }
        // None of the rejected entries changed the earlier target.
        Assert.Equal(45.5, Rotor.Target);
        Finish(w);
    }

    [AvaloniaFact]
    public async Task Reverse_turns_to_the_opposite_of_the_target_else_of_the_heading()
    {
        Start();
        var w = await OpenMain();
        var vm = (MainViewModel)w.DataContext!;
        // With no target the heading, 0, is reversed to 180.
        await vm.ReverseCommand.ExecuteAsync(null);
        Assert.Equal(180, Rotor.Target);
        await Rotor.TurnToAsync(100);
        await vm.ReverseCommand.ExecuteAsync(null);
        // With a target of 100 the target, not the heading, is reversed: 100 + 180 = 280.
        Assert.Equal(280, Rotor.Target);
        Finish(w);
    }

    [AvaloniaFact]
    public async Task Escape_space_and_the_stop_button_stop_the_rotor()
    {
        Start();
        var w = await OpenMain();
        var vm = (MainViewModel)w.DataContext!;

        await Rotor.TurnToAsync(90);
        Key(w, Avalonia.Input.Key.Escape);
        await Until(() => Rotor.Target is null);
        Assert.Null(Rotor.Target);
        Assert.StartsWith("keyboard: stop at ", Rotor.LastCommand);

        await Rotor.TurnToAsync(90);
        Named<TextBox>(w, "DegreesBox").Focus();
        // Space typed into the bearing box must not stop the rotor, so the target stays 90.
        Key(w, Avalonia.Input.Key.Space);
        Assert.Equal(90, Rotor.Target);
        Named<ToggleButton>(w, "TopmostButton").Focus();
        // With focus on a button, Space is the stop key.
        Key(w, Avalonia.Input.Key.Space);
        await Until(() => Rotor.Target is null);
        Assert.Null(Rotor.Target);

        await Rotor.TurnToAsync(90);
        await vm.StopCommand.ExecuteAsync(null);
        Assert.Equal((null, false), (Rotor.Target, Rotor.Moving));
        var held = Rotor.Heading;
        // Waiting 1.5 seconds shows the stopped rotor holds within 0.5° of where it stopped.
        await Until(() => false, 1.5);
        Assert.InRange(Rotor.Heading!.Value, held!.Value - 0.5, held.Value + 0.5);
        Finish(w);
    }

    // ---- R4 Compass, R5 Presets ------------------------------------------------------

    [AvaloniaFact]
    public async Task Clicking_the_compass_rose_turns_there()
    {
        Start();
        var w = await OpenMain();
        var compass = Named<CompassControl>(w, "Compass");
        var b = compass.Bounds;
        // A point 60 pixels right of the centre lies due east, so the target is 90.
        Click(w, compass, new Point(b.Width / 2 + 60, b.Height / 2));
        Assert.Equal(90, Rotor.Target);
        Assert.StartsWith("compass: 90° at ", Rotor.LastCommand);
        Finish(w);
    }

    [AvaloniaFact]
    public async Task Function_keys_turn_to_presets_and_the_menu_stores_the_heading()
    {
        Start();
        var w = await OpenMain();
        var vm = (MainViewModel)w.DataContext!;
        // F3 selects the third preset, named E at 90°.
        Key(w, Avalonia.Input.Key.F3);
        await Until(() => Rotor.Target is not null);
        Assert.Equal(90, Rotor.Target);
        Assert.StartsWith("E: 90° at ", Rotor.LastCommand);
        // The F8 label still shows its 315° default.
        Assert.Contains(Texts(w), t => t.StartsWith("F8 ") && t.EndsWith(" 315°"));

        // Waiting until the heading reaches 6 makes the stored value differ from 0 and from the F8
        // default.
        await Until(() => Rotor.Heading >= 6);
        // The store goes through the preset button's context menu as MainWindow builds it.
        var button = w.GetVisualDescendants().OfType<Button>().Single(b => b.DataContext == vm.Presets[7]);
        // Presets[7] is the F8 button; opening its menu creates the store item.
        button.ContextMenu!.Open(button);
        var store = button.ContextMenu.Items.OfType<MenuItem>().Single();
        // A pump so the item's enabled state is evaluated before it is asserted.
        Dispatcher.UIThread.RunJobs();
        Assert.True(store.IsEffectivelyEnabled);
        store.Command!.Execute(store.CommandParameter);
        button.ContextMenu.Close();
        var stored = vm.Presets[7].Bearing;
        // The rotor was still turning toward 90 from 6 or more, so the stored heading lies between
        // them.
        Assert.InRange(stored, 6, 90);
        Assert.Equal(stored, App.Settings.Presets[7].Bearing);
        Assert.Contains(Texts(w), t => t.StartsWith("F8 ") && t.EndsWith($" {stored:0}°"));
        Assert.Contains($"\"Bearing\": {stored:0}", File.ReadAllText(SettingsFile));
        Finish(w);
    }

    // ---- R8 Elevation ----------------------------------------------------------------

    [AvaloniaFact]
    public async Task Elevation_is_typed_clicked_stepped_and_nudged()
    {
        Start(s => s.Elevation = true);
        var w = await OpenMain();
        var vm = (MainViewModel)w.DataContext!;
        Assert.True(Rotor.HasElevation);
        var box = Named<TextBox>(w, "ElDegreesBox");
        box.Text = "30";
        // The text is set before focusing, and Enter sets the elevation target at once with no
        // wait.
        box.Focus();
        Key(w, Avalonia.Input.Key.Enter);
        Assert.Equal(30, Rotor.ElevationTarget);
        Assert.Contains("→ 30°", Texts(w));

        box.Text = "95";
        Key(w, Avalonia.Input.Key.Enter);
        Assert.Contains("Enter an elevation from 0 to 90.", Texts(w));

        Named<ToggleButton>(w, "TopmostButton").Focus();
        // Focus is moved off the text box; the assertion shows PageUp raising the target by 5,
        // from 30 to 35.
        Key(w, Avalonia.Input.Key.PageUp);
        Assert.Equal(35, Rotor.ElevationTarget);
        await vm.ElStepCommand.ExecuteAsync(60);
        Assert.Equal(60, Rotor.ElevationTarget);

        var arc = Named<ElevationControl>(w, "ElArc");
        var (bw, bh) = (arc.Bounds.Width, arc.Bounds.Height);
        // Recomputes the arc's radius and pivot with the margins the test assumes for
        // ElevationControl's layout.
        var r = Math.Max(20, Math.Min(bw - 44, bh - 44 + 6));
        var centre = new Point((bw - r) / 2 + 6, bh - 16);
        // A point half the radius out at 45° above horizontal (screen y grows downward, hence the
        // minus), so the target should be near 45.
        Click(w, arc, centre + new Point(r / 2 * Math.Cos(Math.PI / 4), -r / 2 * Math.Sin(Math.PI / 4)));
        Assert.InRange(Rotor.ElevationTarget!.Value, 44, 46);
        Assert.StartsWith("elevation arc: ", Rotor.LastCommand);

        // Up to 40 seconds for the elevation to arrive; it must then be within 2.5° of 45.
        await Until(() => Rotor.ElevationTarget is null, 40);
        Assert.InRange(Rotor.Elevation!.Value, 42.5, 47.5);
        Finish(w);
    }

    // ---- R9 Network control ------------------------------------------------------------

    [AvaloniaFact]
    public async Task Pst_datagrams_turn_elevate_stop_and_are_answered()
    {
        var port = Start(s => s.Elevation = true);
        await Until(() => Rotor.Heading is not null);
        // Bound to an ephemeral loopback port so replies to queries come back to this client.
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        async Task<string?> Send(string text)
        {
            await udp.SendAsync(Encoding.ASCII.GetBytes(text), new IPEndPoint(IPAddress.Loopback, port));
            // Only queries, which contain '?', get an answer; the receive is given up after 5
            // seconds.
            if (!text.Contains('?')) return null;
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            return Encoding.ASCII.GetString((await udp.ReceiveAsync(timeout.Token)).Buffer);
        }

        await Send("<PST><AZIMUTH>12</AZIMUTH><ELEVATION>6</ELEVATION></PST>");
        await Until(() => Rotor.ElevationTarget is not null);
        Assert.Equal((12.0, 6.0), (Rotor.Target, Rotor.ElevationTarget));
        // Both axes arrive in one datagram, and LastCommand records the elevation part.
        Assert.StartsWith("network: elevation 6° at ", Rotor.LastCommand);
        await Until(() => Rotor.Target is null && Rotor.ElevationTarget is null);
        // Answers are integer degrees ending in a carriage return.
        Assert.Equal("AZ:12\r", await Send("<PST>AZ?</PST>"));
        Assert.Equal("EL:6\r", await Send("<PST>EL?</PST>"));

        await Send("<PST><ELEVATION>30</ELEVATION></PST>");
        await Until(() => Rotor.ElevationTarget is not null);
        // An elevation-only datagram leaves the azimuth target unset.
        Assert.Equal((30.0, (double?)null), (Rotor.ElevationTarget, Rotor.Target));
        await Send("<PST><STOP>1</STOP></PST>");
        await Until(() => Rotor.ElevationTarget is null);
        Assert.StartsWith("network: stop at ", Rotor.LastCommand);

        // This client holds the port first, so the restarted service must report it busy instead
        // of failing.
        using var squatter = new UdpClient(new IPEndPoint(IPAddress.Loopback, TestApp.FreeUdpPort()));
        Start(s => s.UdpPort = ((IPEndPoint)squatter.Client.LocalEndPoint!).Port);
        Assert.Equal($"UDP port {App.Settings.UdpPort} is busy", Rotor.UdpStatus);
        Rotor.Dispose();
    }

    // ---- R10 Settings dialog -----------------------------------------------------------

    private static async Task<(SettingsWindow Window, SettingsViewModel Vm)> OpenSettings()
    {
        var dlg = new SettingsWindow();
        dlg.Show();
        var vm = (SettingsViewModel)dlg.DataContext!;
        // The rotor model list loads asynchronously; tests wait for it before using Models.
        await Until(() => !vm.ModelsLoading);
        return (dlg, vm);
    }

    private static void Press(Window dlg, string button) => Named<Button>(dlg, button).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public async Task Settings_dialog_validates_saves_applies_and_cancels()
    {
        Start();
        var (dlg, vm) = await OpenSettings();
        Assert.Contains(vm.Models, m => m.Id == 603);
        // A fresh 0 to 360 travel is reported as nord360.
        Assert.Equal("nord360", vm.Travel!.Value);

        // Choosing the second travel fills in -180 and 180.
        vm.Travel = vm.Travels[1];
        Assert.Equal((-180m, 180m), (vm.Min, vm.Max));
        vm.Min = 0;
        vm.Max = 45;
        // Editing the limits by hand turns the travel into "custom".
        Assert.Equal("custom", vm.Travel.Value);
        // A 45° span is rejected, and the dialog stays open showing the span rule.
        Press(dlg, "SaveButton");
        Assert.True(dlg.IsVisible);
        Assert.Contains("The travel must span 90° to 540°.", Texts(dlg));

        vm.Max = 450;
        // 0 to 450 matches a named travel again.
        Assert.Equal("nord450", vm.Travel.Value);
        vm.Hamlib = true;
        Assert.False(vm.Simulated);
        // Hamlib needs a model and then a non-blank port; each is checked on save.
        vm.Model = null;
        Press(dlg, "SaveButton");
        Assert.Equal("Choose a rotor model.", vm.Error);
        vm.Model = vm.Models.First(m => m.Id == 603);
        vm.Port = " ";
        Press(dlg, "SaveButton");
        Assert.Equal("Enter the rotor's port.", vm.Error);
        Assert.True(dlg.IsVisible);

        // The port is saved trimmed.
        vm.Port = " /dev/ttyUSB0 ";
        vm.Offset = 10;
        vm.Theme = vm.Themes.First(t => t.Value == ThemeMode.Dark);
        vm.Presets[0].Name = " ";
        // On save a blank preset name becomes "P1" and bearing 370 wraps to 10.
        vm.Presets[1].Bearing = 370;
        Press(dlg, "SaveButton");
        Assert.False(dlg.IsVisible);
        var s = App.Settings;
        Assert.Equal((RotorBackend.Hamlib, 603, "/dev/ttyUSB0", 0.0, 450.0, 10.0), (s.Backend, s.HamlibModel, s.Port, s.Min, s.Max, s.Offset));
        Assert.Equal(("P1", 10.0), (s.Presets[0].Name, s.Presets[1].Bearing));
        Assert.Equal(ThemeVariant.Dark, Application.Current!.RequestedThemeVariant);
        // Saving reaches the running service, whose limits change at once.
        Assert.Equal(450, Rotor.Limits.Max);
        Assert.Contains("/dev/ttyUSB0", File.ReadAllText(SettingsFile));

        (dlg, vm) = await OpenSettings();
        vm.Simulated = true;
        vm.Travel = vm.Travels[0];
        // Cancel discards the edits, so the saved backend and maximum stay.
        Press(dlg, "CancelButton");
        Assert.False(dlg.IsVisible);
        Assert.Equal((RotorBackend.Hamlib, 450.0), (App.Settings.Backend, App.Settings.Max));

        (dlg, vm) = await OpenSettings();
        vm.Simulated = true;
        vm.Theme = vm.Themes[0];
        Press(dlg, "SaveButton");
        Assert.Equal(RotorBackend.Simulated, App.Settings.Backend);
        // Switching back to the simulated backend restarts the service, which must report a
        // heading again.
        await Until(() => Rotor.Heading is not null);
        Assert.Equal("Simulated rotor", Rotor.RotorName);
        Rotor.Dispose();
    }

    // ---- R11 Languages -----------------------------------------------------------------

    [AvaloniaFact]
    public async Task Languages_list_shipped_and_user_catalogs_and_a_change_shows_at_once()
    {
        Start();
        Directory.CreateDirectory(RotoStation.SettingsStore.UserLanguageFolder);
        // A user catalog with only two keys, placed in the user language folder.
        var user = Path.Combine(RotoStation.SettingsStore.UserLanguageFolder, "de.json");
        File.WriteAllText(user, """{ "language.name": "Deutsch", "main.heading": "RICHTUNG" }""");
        try
        {
            var w = await OpenMain();
            Assert.Contains("HEADING", Texts(w));
            var (dlg, vm) = await OpenSettings();
            // The list mixes shipped and user catalogs, ordered by name.
            Assert.Equal(["Deutsch", "English", "Italiano"], vm.Languages.Select(l => l.Name));
            Assert.Contains("Language", Texts(dlg));
            vm.Language = vm.Languages.Single(l => l.Code == "it");
            Press(dlg, "SaveButton");
            Assert.Equal(("it", "it"), (L.Loc.CurrentLanguage, App.Settings.Language));
            Assert.Contains("AZIMUT", Texts(w));
            // "Impostazioni" may be a button's string Content rather than a TextBlock, so both are
            // searched.
            Assert.Contains("Impostazioni", Texts(w).Concat(w.GetVisualDescendants().OfType<Button>().Select(b => b.Content as string ?? "")));

            // Switching language directly must update the open window immediately.
            L.Loc.SetLanguage("de");
            Assert.Contains("RICHTUNG", Texts(w));
            // A key the user's catalog lacks shows in English.
            Assert.Contains("TARGET", Texts(w));
            Finish(w);
        }
        finally
        {
            File.Delete(user);
            // Reset so later tests and loads are not left in another language.
            App.Settings.Language = "";
            L.Loc.SetLanguage("en");
        }
    }

    [Fact]
    public void Shipped_catalogs_cover_every_key_the_program_uses()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(root.FullName, "002_RotoStation", "src"))) root = root.Parent!;
        var keys = Directory.GetFiles(Path.Combine(root.FullName, "002_RotoStation", "src"))
            .SelectMany(f => System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(f), @"L\.(?:T|F)\(""([^""]+)""|\{(?:m|local):T ([^}]+)\}"))
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim())
            .ToHashSet();
        // Guards against a pattern that silently matches almost nothing.
        Assert.True(keys.Count > 50);
        foreach (var code in new[] { "en", "it" })
        {
            var catalog = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "lang-roto", code + ".json")))!;
            // Every found key must be present in both the English and the Italian catalog copied
            // beside the test binaries.
            Assert.Empty(keys.Where(k => !catalog.ContainsKey(k)));
        }
    }
}
