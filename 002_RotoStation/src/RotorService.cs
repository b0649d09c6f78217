using CommunityToolkit.Mvvm.ComponentModel;
using LogBook.Rotator;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RotoStation
{
    public sealed partial class RotorService : ObservableObject, IDisposable
    {
        private IRotator? _rotor;
        private RotorLimits _limits = RotorLimits.North360;
        private PstServer? _server;
        private CancellationTokenSource? _loop;

        // Raw axis positions, pending targets, and when each command was sent
        // and the read-back last changed.
        private double? _raw;
        private double? _targetRaw;
        private double? _lastRaw;
        private double? _elTargetRaw;
        private double? _lastEl;
        private DateTime _commandAt, _lastChangeAt;
        private DateTime _elCommandAt, _elChangeAt;
        private bool _useElevation;

        [ObservableProperty] private double? heading;
        [ObservableProperty] private double? target;
        [ObservableProperty] private bool moving;
        [ObservableProperty] private bool hasElevation;
        [ObservableProperty] private double? elevation;
        [ObservableProperty] private double? elevationTarget;
        [ObservableProperty] private bool connected;
        [ObservableProperty] private string status = "";
        [ObservableProperty] private bool statusIsError;
        [ObservableProperty] private string lastCommand = "";
        [ObservableProperty] private string udpStatus = "";
        [ObservableProperty] private string rotorName = "";
        public RotorLimits Limits => _limits;

        public void Start(RotoSettings s)
        {
            StopAll();
            _limits = s.Limits;
            OnPropertyChanged(nameof(Limits));
            _rotor = s.Backend == RotorBackend.Hamlib
                ? new HamlibRotator(s.HamlibModel, s.Port, s.Baud, _limits,
                      ModelName(s.HamlibModel), s.Elevation)
                : new SimulatedRotator(_limits, start: RotorMath.Clamp(0, _limits));
            // Elevation is used only when the settings ask for it and the backend implements
            // IElevationRotator.
            _useElevation = s.Elevation && _rotor is IElevationRotator;
            HasElevation = _useElevation;
            _lastEl = _elTargetRaw = null;
            Elevation = ElevationTarget = null;
            RotorName = s.Backend == RotorBackend.Hamlib
                ? _rotor.Name + " · " + s.Port
                : L.T("rotor.simulated");
            _raw = _lastRaw = _targetRaw = null;
            Target = Heading = null;
            Moving = false;

            try
            {
                // Report no position to a network query until the rotor is open,
                // then serve its actual azimuth (and elevation) to whoever asks.
                _server = new PstServer(s.UdpPort, OnUdpCommand,
                    () => _open ? Heading : null,
                    elevation: () => _open && _useElevation ? Elevation : null);
                UdpStatus = L.F("udp.listening", s.UdpPort);
            }
            catch (System.Net.Sockets.SocketException) { UdpStatus = L.F("udp.busy", s.UdpPort); }

            _loop = new CancellationTokenSource();
            // The loop gets this rotor and token as arguments, read here, so a later Start that
            // replaces _rotor cannot redirect an old loop. StopAll cancels that loop's token.
            var rotor = _rotor; var token = _loop.Token;
            _ = Task.Run(() => LoopAsync(rotor, token));
        }

        private static string ModelName(int id)
        {
            foreach (var m in HamlibRotator.Models()) if (m.Id == id) return m.Display;
            return $"Hamlib {id}";
        }

        /// <summary>
        /// Volatile because the poll loop and the network server's callbacks read it while StopAll
        /// writes it.
        /// </summary>
        private volatile bool _open;

        private async Task LoopAsync(IRotator rotor, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                // (Re)open as a SEPARATE step, so that a rotor that is still
                // starting up keeps being retried until it answers, rather
                // than the connect dying once.
                if (!_open)
                {
                    Ui(() => { Status = L.T("status.connecting"); StatusIsError = false; });
                    try
                    {
                        await rotor.OpenAsync(ct).ConfigureAwait(false);
                        _open = true;
                        Ui(() => Connected = true);
                    }
                    catch (OperationCanceledException) { break; }
                    catch (Exception ex)
                    {
                        Ui(() =>
                        {
                            Connected = false;
                            Status = L.F("status.openFailed", ex.Message);
                            StatusIsError = true;
                        });
                        // After a failed open, wait 10 s before retrying. Cancelling during the
                        // wait ends the loop.
                        try { await Task.Delay(10000, ct).ConfigureAwait(false); }
                        catch (OperationCanceledException) { break; }
                        continue;
                    }
                }

                try
                {
                    if (_useElevation && rotor is IElevationRotator el)
                    {
                        var (raw, deg) = await el.GetAzElAsync(ct).ConfigureAwait(false);
                        Ui(() => { OnElevation(deg); OnPosition(raw); });
                    }
                    else
                    {
                        var raw = await rotor.GetPositionAsync(ct).ConfigureAwait(false);
                        Ui(() => OnPosition(raw));
                    }
                }
                catch (OperationCanceledException) { break; }
                catch (Exception ex)
                {
                    // A failed read is shown on the panel rather than swallowed, and the rotor is
                    // opened again on the next pass, since its connection may have dropped. A loop
                    // already stopped leaves the flag to the rotor that replaced it.
                    if (ct.IsCancellationRequested) break;
                    _open = false;
                    Ui(() => { Connected = false; Status = L.F("status.readFailed", ex.Message); StatusIsError = true; });
                }
                // Polls every 0.5 s while moving and every 1 s otherwise. Moving is read here off
                // the UI thread.
                try { await Task.Delay(Moving ? 500 : 1000, ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
            }
        }

        // What the status line says, given the pending azimuth and elevation targets.
        private string StatusText()
        {
            // A missing Target or ElevationTarget shows as 0 in these messages.
            if (_targetRaw != null && _elTargetRaw != null)
                return L.F("status.turningAzEl", Math.Round(Target.GetValueOrDefault()), Math.Round(ElevationTarget.GetValueOrDefault()));
            if (_targetRaw != null)
                return L.F("status.turning", Math.Round(Target.GetValueOrDefault()));
            if (_elTargetRaw != null)
                return L.F("status.elevating", Math.Round(ElevationTarget.GetValueOrDefault()));
            return L.T("status.still");
        }

        // Show the heading read back, and drop the target once it is reached
        // or the antenna has stopped moving.
        private void OnPosition(double raw)
        {
            var t = DateTime.UtcNow;
            // As for elevation, only a step of at least 0.5° moves the change time.
            if (_lastRaw == null || Math.Abs(raw - _lastRaw.Value) >= 0.5) _lastChangeAt = t;
            _raw = _lastRaw = raw;
            Heading = RotorMath.ToBearing(raw, Limits);
            if (_targetRaw is double tr
                && (Math.Abs(raw - tr) <= 1.5
                    || ((t - _commandAt).TotalSeconds > 4 && (t - _lastChangeAt).TotalSeconds > 4)))
            {
                _targetRaw = null;
                Target = null;
            }
            Moving = _targetRaw != null || _elTargetRaw != null;
            Status = StatusText();
            StatusIsError = false;
        }

        // Show the elevation read back, and drop the target once it is reached
        // or the antenna has stopped moving.
        private void OnElevation(double el)
        {
            var t = DateTime.UtcNow;
            // The change time moves only on a step of at least 0.5°, so smaller jitter counts as
            // standing still.
            if (_lastEl == null || Math.Abs(el - _lastEl.Value) >= 0.5) _elChangeAt = t;
            _lastEl = el;
            Elevation = el;
            // The target clears when within 1.5°, for example 30° commanded and 28.6° read. It
            // also clears when more than 4 s have passed both since the command and since the last
            // change, which covers a stalled antenna.
            if (_elTargetRaw is double et
                && (Math.Abs(el - et) <= 1.5
                    || ((t - _elCommandAt).TotalSeconds > 4 && (t - _elChangeAt).TotalSeconds > 4)))
            {
                _elTargetRaw = null;
                ElevationTarget = null;
            }
        }

        // The bearing is turned into a position on the rotor's own axis.
        public async Task TurnToAsync(double bearing, string? source = null)
        {
            if (_rotor == null) return;
            bearing = RotorMath.Normalize(bearing);
            // Nothing observed yet (a fresh start): fall back to zero,
            // clamped into the rotor's range.
            double from = _raw ?? RotorMath.Clamp(0, _limits);
            // The current raw position is passed so the target is worked out from where the rotor
            // is now.
            double raw = RotorMath.TargetPosition(bearing, from, _limits);
            // Resetting the change time here starts the stall timing afresh for this command.
            _targetRaw = raw; _commandAt = _lastChangeAt = DateTime.UtcNow;
            // Shows the chosen axis position converted back to a bearing, not the raw request.
            Target = RotorMath.ToBearing(raw, _limits);
            Moving = true;
            Status = StatusText();
            StatusIsError = false;
            if (source != null) LastCommand = L.F("cmd.from", source, Math.Round(bearing), DateTime.Now.ToString("HH:mm:ss"));
            try
            {
                // Azimuth and elevation go together so a turn never disturbs
                // the antenna's height; before any read-back, the height is read first.
                if (_useElevation && _rotor is IElevationRotator el)
                    await el.SetAzElAsync(raw, _elTargetRaw ?? _lastEl ?? (await el.GetAzElAsync().ConfigureAwait(true)).Elevation).ConfigureAwait(true);
                else
                    await _rotor.SetPositionAsync(raw).ConfigureAwait(true);
            }
            catch (Exception ex) { Status = L.F("status.sendFailed", ex.Message); StatusIsError = true; }
        }

        public async Task ElevateToAsync(double elevation, string? source = null)
        {
            if (_rotor is not IElevationRotator el || !_useElevation) return;
            // Clamped to the limits and rounded to 0.1°, so 45.27 becomes 45.3.
            elevation = Math.Round(RotorMath.ClampElevation(elevation, _limits), 1);
            _elTargetRaw = elevation; _elCommandAt = _elChangeAt = DateTime.UtcNow;
            ElevationTarget = elevation;
            Moving = true;
            Status = StatusText();
            StatusIsError = false;
            if (source != null) LastCommand = L.F("cmd.elFrom", source, Math.Round(elevation), DateTime.Now.ToString("HH:mm:ss"));
            // Azimuth is the pending target, else the current position, else zero clamped into
            // range, so raising the antenna keeps its heading.
            try { await el.SetAzElAsync(_targetRaw ?? _raw ?? RotorMath.Clamp(0, _limits), elevation).ConfigureAwait(true); }
            catch (Exception ex) { Status = L.F("status.sendFailed", ex.Message); StatusIsError = true; }
        }

        public async Task StopAsync(string? source = null)
        {
            // Targets and Moving are cleared even when no rotor is open.
            _targetRaw = null; Target = null;
            _elTargetRaw = null; ElevationTarget = null;
            Moving = false;
            if (source != null) LastCommand = L.F("cmd.stopFrom", source, DateTime.Now.ToString("HH:mm:ss"));
            if (_rotor == null) return;
            try { await _rotor.StopAsync().ConfigureAwait(true); Status = L.T("status.stopped"); }
            catch (Exception ex) { Status = L.F("status.sendFailed", ex.Message); StatusIsError = true; }
        }

        private Task OnUdpCommand(PstCommand c)
        {
            // Network commands arrive off the UI thread; act on them there.
            Ui(() =>
            {
                // Started without awaiting; each handler catches its own send errors. Any other
                // command kind is ignored.
                if (c.Kind == PstCommandKind.Azimuth) _ = TurnAndElevateAsync(c);
                else if (c.Kind == PstCommandKind.Elevation && c.Elevation is { } el) _ = ElevateToAsync(el, L.T("cmd.network"));
                else if (c.Kind == PstCommandKind.Stop) _ = StopAsync(L.T("cmd.network"));
            });
            // Returns at once; the command is only queued to the UI thread.
            return Task.CompletedTask;
        }

        private async Task TurnAndElevateAsync(PstCommand c)
        {
            // Turn first: ElevateToAsync then reads the new _targetRaw, so the elevation send
            // keeps the new azimuth.
            await TurnToAsync(c.Azimuth, L.T("cmd.network"));
            if (c.Elevation is { } el) await ElevateToAsync(el, L.T("cmd.network"));
        }

        private static void Ui(Action a)
        {
            // Runs inline on the UI thread, otherwise posts without waiting for completion.
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess()) a();
            else Avalonia.Threading.Dispatcher.UIThread.Post(a);
        }

        private void StopAll()
        {
            // Stops the loop and the server before the rotor is released. _open is cleared below
            // so server queries report no position.
            _loop?.Cancel(); _loop = null;
            _server?.Dispose(); _server = null;
            var old = _rotor;
            _rotor = null;
            // Closing a rotor can take long enough to stall whichever thread
            // asks, so the close is off-thread.
            _open = false;
            Connected = false;
            if (old != null)
            {
                // Errors from closing the old rotor are discarded.
                _ = Task.Run(() => { try { old.Dispose(); } catch (Exception) { } });
            }
        }

        public void Dispose() => StopAll();
    }
}
