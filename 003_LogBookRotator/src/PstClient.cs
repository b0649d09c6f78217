using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LogBook.Rotator;

/// <summary>
/// Il PSTRotator come rotore remoto: manda i comandi XML UDP sulla porta configurata (12000
/// di default) e legge il <c>&lt;PST&gt;</c> che torna al mittente.
/// </summary>
public sealed class PstClient : IDisposable
{
    /// <summary>
    /// Bound to loopback on port 0 so the OS picks a free local port. Replies are sent back to this
    /// sender address, which is why QueryAsync can read them on this same socket.
    /// </summary>
    private readonly UdpClient _udp = new(new IPEndPoint(IPAddress.Loopback, 0));
    private readonly IPEndPoint _target;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public PstClient(int port = PstProtocol.DefaultPort)
    {
        _target = new IPEndPoint(IPAddress.Loopback, port);
        PstProtocol.NoConnReset(_udp.Client);
    }

    /// <summary>Gira verso <paramref name="bearing"/> (gradi assoluti).</summary>
    public Task TurnAsync(double bearing) => SendAsync(PstProtocol.Azimuth(bearing));

    /// <summary>Ferma la rotazione.</summary>
    public Task StopAsync() => SendAsync(PstProtocol.Stop);

    public Task ElevateAsync(double elevation) => SendAsync(PstProtocol.Elevation(elevation));

    /// <summary>
    /// Send failures are dropped. Turn, stop and elevate are fire-and-forget, and a failed query
    /// send just ends in the timeout.
    /// </summary>
    private async Task SendAsync(string text)
    {
        byte[] m = Encoding.ASCII.GetBytes(text);
        try
        {
            await _udp.SendAsync(m, _target).ConfigureAwait(false);
        }
        catch (SocketException)
        {
        }
    }

    /// <summary>
    /// Legge la posizione corrente. Chiede il <c>&lt;PST&gt;AZ?</c> a PST e aspetta la
    /// risposta sullo stesso socket.
    /// </summary>
    /// <param name="timeout">Quanto aspettare prima di dichiararsi senza rotore.</param>
    public async Task<double?> QueryAsync(TimeSpan timeout)
    {
        // Only one query at a time, so two callers never read each other's reply.
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // Non vogliamo rispondere in ritardo col vento in poppa da una richiesta lasciata
            // a metà.
            while (_udp.Available > 0)
                try { _udp.Client.Receive(new byte[512]); }
                catch (SocketException) { break; }

            await SendAsync(PstProtocol.Query).ConfigureAwait(false);
            using var stop = new CancellationTokenSource(timeout);
            while (true)
            {
                try
                {
                    // When the timeout expires, the token cancels this receive and the query
                    // returns null.
                    var result = await _udp.ReceiveAsync(stop.Token).ConfigureAwait(false);
                    var az = PstProtocol.ParseReply(Encoding.ASCII.GetString(result.Buffer));
                    if (az is not null)
                        return az;
                    // PST manda anche le sue conferme qualche volta: tiriamo dritto finché
                    // non c'è un angolo o scatta il termine.
                }
                catch (OperationCanceledException) { return null; }
                catch (SocketException)
                {
                    // A socket error before the deadline does not end the query; it goes on
                    // waiting for an angle.
                    if (stop.IsCancellationRequested)
                        return null;
                }
            }
        }
        finally { _gate.Release(); }
    }

    public void Dispose() => _udp.Dispose();
}
