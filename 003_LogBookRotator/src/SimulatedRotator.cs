/*
 * Simulates a rotator that moves toward a commanded azimuth and elevation at a fixed speed, so it
 * can be tried live without real hardware. Nothing runs in the background: each read or command
 * first calls Advance, which moves the state by however much time has passed since the previous
 * call. One lock guards all of this state, and every target is clamped to the limits.
 */
namespace LogBook.Rotator;

/// <summary>
/// Rotore simulato: gira a velocità finita, così si può provare dal vivo senza
/// muovere nulla. La posizione si aggiorna sulla lettura, e fin lì non si pretende.
/// </summary>
public sealed class SimulatedRotator : IElevationRotator
{
    private readonly RotorLimits _limits;
    /// <summary>
    /// The clock can be injected so tests control elapsed time. Otherwise it falls back to
    /// DateTime.UtcNow.
    /// </summary>
    private readonly Func<DateTime> _clock;
    private readonly object       _lock = new();

    private double   _position;
    private double   _target;
    private double   _el;
    private double   _elTarget;
    /// <summary>
    /// Holds the time of the last Advance call. Each call uses up the interval since then and
    /// resets this value.
    /// </summary>
    private DateTime _since;

    /// <summary>Velocità dell'inclinazione, a parte da quella dell'azimut.</summary>
    public double ElevationDegreesPerSecond { get; init; } = 3;

    public SimulatedRotator(RotorLimits limits, double degreesPerSecond = 6,
                            double start = 0, Func<DateTime>? clock = null)
    {
        _limits = limits;
        _clock  = clock ?? (() => DateTime.UtcNow);
        DegreesPerSecond = degreesPerSecond;
        // The start value is clamped to the limits. For example, with South180 a start of 200
        // becomes 180.
        _position = _target = RotorMath.Clamp(start, limits);
        _since    = _clock();
    }

    public string Name => "Simulato";
    public double DegreesPerSecond { get; }

    public Task OpenAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task<double> GetPositionAsync(CancellationToken ct = default)
    {
        // Only the returned value is rounded to one decimal. The internal position keeps full
        // precision.
        lock (_lock) return Task.FromResult(Math.Round(Advance(), 1));
    }

    public Task SetPositionAsync(double position, CancellationToken ct = default)
    {
        lock (_lock)
        {
            // Advance runs before the target changes, so time already elapsed is spent moving
            // toward the old target.
            Advance();
            _target = RotorMath.Clamp(position, _limits);
        }
        return Task.CompletedTask;
    }

    public Task<(double Azimuth, double Elevation)> GetAzElAsync(CancellationToken ct = default)
    {
        lock (_lock)
            return Task.FromResult((Math.Round(Advance(), 1), Math.Round(_el, 1)));
    }

    public Task SetAzElAsync(double azimuth, double elevation, CancellationToken ct = default)
    {
        lock (_lock)
        {
            Advance();
            _target   = RotorMath.Clamp(azimuth, _limits);
            _elTarget = RotorMath.ClampElevation(elevation, _limits);
        }
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken ct = default)
    {
        lock (_lock)
        {
            // Setting each target to the current value stops further movement.
            _target   = Advance();
            _elTarget = _el;
        }
        return Task.CompletedTask;
    }

    // Gira quel tanto che deve, mai oltre la rotta chiesta.
    private double Advance()
    {
        DateTime now = _clock();
        double seconds = (now - _since).TotalSeconds;
        _since = now;
        // Example: at 6 degrees per second with 0.5 s elapsed, the step is 3. From 10 toward 12
        // the difference is 2, which is within the step, so the position lands on 12 without
        // overshooting.
        double step = seconds * DegreesPerSecond;
        if (step > 0 && _position != _target)
        {
            double diff = _target - _position;
            _position = Math.Abs(diff) <= step ? _target : _position + Math.Sign(diff) * step;
        }
        double elStep = seconds * ElevationDegreesPerSecond;
        if (elStep > 0 && _el != _elTarget)
        {
            double elDiff = _elTarget - _el;
            _el = Math.Abs(elDiff) <= elStep ? _elTarget : _el + Math.Sign(elDiff) * elStep;
        }
        return _position;
    }

    public void Dispose() { }
}
