/*
 * Drives a rotor directly through Hamlib. OpenAsync creates a handle for the model number, applies
 * port, speed and limits as configuration tokens, then opens it. The position, move and stop
 * methods all call the library on that same handle. Every operation goes through Run, which holds
 * a one-slot semaphore and runs the native call on a pool thread, so calls never overlap; Dispose
 * takes the same semaphore before closing. Until OpenAsync succeeds the handle is zero, and Check
 * turns that into a "not connected" RotatorException.
 */
using System.Globalization;

namespace LogBook.Rotator;

/// <summary>Guida diretta di un rotore tramite la libreria Hamlib.</summary>
public sealed class HamlibRotator : IElevationRotator
{
    private readonly int _model;
    private readonly string _port;
    private readonly int _baud;
    private readonly RotorLimits _limits;
    private readonly bool _elevation;
    /// <summary>
    /// One slot, shared by Run and Dispose: at most one native call on this rotor runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Zero means not open. OpenAsync sets it, and it is cleared again when opening fails and in
    /// Dispose.
    /// </summary>
    private IntPtr _rot;

    public HamlibRotator(int model, string port, int baud, RotorLimits limits, string name, bool elevation = false)
    {
        _model = model;
        _port = port;
        _baud = baud;
        _limits = limits;
        _elevation = elevation;
        Name = name;
    }

    public string Name { get; }

    public static bool Available() => HamlibRot.Available();

    public static IReadOnlyList<RotorModel> Models()
    {
        try { return HamlibRot.Models(); }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        { return []; }
    }

    public Task OpenAsync(CancellationToken ct = default) => Run(() =>
    {
        if (!HamlibRot.Available()) throw new RotatorException("libreria Hamlib non trovata");
        HamlibRot.rig_set_debug(0);
        // Opened again, as after a rotor block: the handle already open is closed and released first.
        if (_rot != IntPtr.Zero) { HamlibRot.rot_close(_rot); HamlibRot.rot_cleanup(_rot); _rot = IntPtr.Zero; }
        // rot_init returns zero for a model number the loaded backends do not know, which is
        // reported as an unknown model.
        _rot = HamlibRot.rot_init((uint)_model);
        if (_rot == IntPtr.Zero) throw new RotatorException($"modello Hamlib {_model} sconosciuto");

        // Port and speed are applied only when given (non-blank path, positive baud), otherwise
        // the backend keeps its own defaults.
        if (!string.IsNullOrWhiteSpace(_port)) Conf("rot_pathname", _port);
        if (_baud > 0) Conf("serial_speed", _baud.ToString(CultureInfo.InvariantCulture));

        // Invariant culture keeps the decimal point, so a limit of 359.5 is sent as "359.5" and
        // not "359,5".
        Conf("min_az", _limits.Min.ToString(CultureInfo.InvariantCulture));
        Conf("max_az", _limits.Max.ToString(CultureInfo.InvariantCulture));
        if (_elevation)
        {
            Conf("min_el", _limits.ElMin.ToString(CultureInfo.InvariantCulture));
            Conf("max_el", _limits.ElMax.ToString(CultureInfo.InvariantCulture));
        }

        var rc = HamlibRot.rot_open(_rot);
        if (rc != 0)
        {
            // The handle was never opened, so only cleanup is called, and it is zeroed so a later
            // OpenAsync starts fresh.
            HamlibRot.rot_cleanup(_rot);
            _rot = IntPtr.Zero;
            throw new RotatorException(_port + ": " + HamlibRot.Error(rc));
        }
        return 0;
    }, ct);

    private void Conf(string token, string value)
    {
        // A zero token means the backend has no such parameter, and the value is skipped without
        // an error.
        var t = HamlibRot.rot_token_lookup(_rot, token);
        if (t.Value != 0) HamlibRot.rot_set_conf(_rot, t, value);
    }

    /// <summary>
    /// The elevation from the last position read, reused by SetPositionAsync so an azimuth-only
    /// move keeps the current elevation.
    /// </summary>
    private float _lastEl;

    public Task<double> GetPositionAsync(CancellationToken ct = default) => Run(() =>
    {
        Check(HamlibRot.rot_get_position(_rot, out var az, out var el));
        _lastEl = el;
        // Rounded to one decimal, e.g. 123.46 becomes 123.5; the elevation is only stored.
        return Math.Round(az, 1);
    }, ct);

    public Task<(double Azimuth, double Elevation)> GetAzElAsync(CancellationToken ct = default) => Run(() =>
    {
        Check(HamlibRot.rot_get_position(_rot, out var az, out var el));
        _lastEl = el;
        return (Math.Round(az, 1), Math.Round(el, 1));
    }, ct);

    public Task SetPositionAsync(double position, CancellationToken ct = default) => Run(() =>
    {
        // On an elevation rotor the last elevation read is sent again, clamped to the limits;
        // otherwise 0 is sent.
        var el = _elevation ? (float)RotorMath.ClampElevation(_lastEl, _limits) : 0f;
        Check(HamlibRot.rot_set_position(_rot, (float)RotorMath.Clamp(position, _limits), el));
        return 0;
    }, ct);

    public Task SetAzElAsync(double azimuth, double elevation, CancellationToken ct = default) => Run(() =>
    {
        var el = _elevation ? (float)RotorMath.ClampElevation(elevation, _limits) : 0f;
        Check(HamlibRot.rot_set_position(_rot, (float)RotorMath.Clamp(azimuth, _limits), el));
        return 0;
    }, ct);

    public Task StopAsync(CancellationToken ct = default) => Run(() =>
    {
        Check(HamlibRot.rot_stop(_rot));
        return 0;
    }, ct);

    /// <summary>
    /// The zero-handle test comes first, so "not connected" wins over whatever code the call
    /// returned.
    /// </summary>
    private void Check(int rc)
    {
        if (_rot == IntPtr.Zero) throw new RotatorException("rotore non collegato");
        if (rc != 0) throw new RotatorException(HamlibRot.Error(rc));
    }

    /// <summary>
    /// Serializza le chiamate alla libreria ed esegue il lavoro su un thread
    /// del pool.
    /// </summary>
    private async Task<T> Run<T>(Func<T> work, CancellationToken ct)
    {
        // Only the wait honours the token: once the slot is taken the work runs to the end
        // uncancelled, and the slot is always released.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            return await Task.Run(work, CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    public void Dispose()
    {
        // Stessa serializzazione delle operazioni: la libreria non è rientrante.
        _gate.Wait();
        try
        {
            // Nothing to close when the rotor was never opened or was already disposed.
            if (_rot == IntPtr.Zero) return;
            try
            {
                HamlibRot.rot_close(_rot);
                HamlibRot.rot_cleanup(_rot);
            }
            catch (Exception)
            {
                // errori in chiusura ignorati
            }
            _rot = IntPtr.Zero;
        }
        finally
        {
            _gate.Release();
        }
    }
}

/// <summary>
/// Raised for every rotor failure, with the Hamlib error text or an Italian message.
/// </summary>
public sealed class RotatorException(string message) : Exception(message);
