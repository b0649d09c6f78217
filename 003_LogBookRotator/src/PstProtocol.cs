/*
 * Carries rotor commands in the PST text format over UDP. The PstProtocol builders produce command
 * and reply strings, and Parse, ParseReply and ParseElevationReply read them back with
 * case-insensitive regular expressions that accept a comma or a dot as decimal separator.
 * PstServer binds a UDP socket, receives datagrams in a background loop, answers AZ? and EL?
 * queries from the position callbacks, and passes every other recognised command to the command
 * callback. A query reply goes to the sender and also to the loopback reply port, one above the
 * listening port.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace LogBook.Rotator;

/// <summary>
/// Elevation stays null when the datagram carried no readable ELEVATION value.
/// </summary>
public readonly record struct PstCommand(PstCommandKind Kind, double Azimuth = 0, double? Elevation = null);

/// <summary>Formato testuale PST per il comando del rotore via UDP.</summary>
public static partial class PstProtocol
{
    /// <summary>
    /// With this port the server's reply port is 12001.
    /// </summary>
    public const int DefaultPort = 12000;

    public const string Stop = "<PST><STOP>1</STOP></PST>";
    public const string Query = "<PST>AZ?</PST>";
    public const string QueryElevation = "<PST>EL?</PST>";

    /// <summary>
    /// The bearing is normalized and then rounded with Math.Round's default to-even rule, so 12.5
    /// is sent as 12 and 13.5 as 14.
    /// </summary>
    public static string Azimuth(double bearing)
        => $"<PST><AZIMUTH>{Math.Round(RotorMath.Normalize(bearing))}</AZIMUTH></PST>";

    public static string Elevation(double elevation)
        => $"<PST><ELEVATION>{Math.Round(elevation)}</ELEVATION></PST>";

    /// <summary>Risposta "EL:xx" a una query di elevazione.</summary>
    public static string ReplyElevation(double elevation)
        => "EL:" + Math.Round(elevation).ToString(CultureInfo.InvariantCulture);

    /// <summary>Risposta "AZ:xxx" a una query di azimut.</summary>
    public static string Reply(double bearing)
        => "AZ:" + Math.Round(RotorMath.Normalize(bearing)).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// An optional minus sign and one decimal part are accepted, e.g. "-12,5"; Parse swaps the
    /// comma for a dot before reading it.
    /// </summary>
    [GeneratedRegex(@"<AZIMUTH>\s*(-?\d+(?:[.,]\d+)?)\s*</AZIMUTH>", RegexOptions.IgnoreCase)]
    private static partial Regex AzimuthRx();

    [GeneratedRegex(@"<ELEVATION>\s*(-?\d+(?:[.,]\d+)?)\s*</ELEVATION>", RegexOptions.IgnoreCase)]
    private static partial Regex ElevationRx();

    [GeneratedRegex(@"EL\?", RegexOptions.IgnoreCase)]
    private static partial Regex QueryElRx();

    /// <summary>
    /// Anchored at the start with free spacing, so " el : 12" matches and "X EL:12" does not.
    /// </summary>
    [GeneratedRegex(@"^\s*EL\s*:\s*(-?\d+(?:[.,]\d+)?)", RegexOptions.IgnoreCase)]
    private static partial Regex ReplyElRx();

    [GeneratedRegex(@"<STOP>\s*1\s*</STOP>", RegexOptions.IgnoreCase)]
    private static partial Regex StopRx();

    [GeneratedRegex(@"AZ\?", RegexOptions.IgnoreCase)]
    private static partial Regex QueryRx();

    [GeneratedRegex(@"^\s*AZ\s*:\s*(-?\d+(?:[.,]\d+)?)", RegexOptions.IgnoreCase)]
    private static partial Regex ReplyRx();

    /// <summary>Azimut + (facoltativo) elevazione. Stop vince sempre sui movimenti.</summary>
    public static PstCommand Parse(string text)
    {
        // Empty or blank input gives the default command, which the server ignores.
        if (string.IsNullOrWhiteSpace(text)) return default;
        // Stop is tested first, so a datagram carrying both STOP 1 and AZIMUTH 90 yields only
        // Stop.
        if (StopRx().IsMatch(text)) return new PstCommand(PstCommandKind.Stop);

        double? el = null;
        var em = ElevationRx().Match(text);
        // The elevation is clamped to 0–180, so -5 becomes 0 and 200 becomes 180.
        if (em.Success && double.TryParse(em.Groups[1].Value.Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out var e))
            el = Math.Clamp(e, 0, 180);

        var azm = AzimuthRx().Match(text);
        // A readable azimuth gives an Azimuth command, carrying the elevation too when one was
        // parsed.
        if (azm.Success && double.TryParse(azm.Groups[1].Value.Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out var az))
            return new PstCommand(PstCommandKind.Azimuth, RotorMath.Normalize(az), el);

        // An elevation with no azimuth becomes an Elevation command whose azimuth field is left at
        // 0.
        if (el.HasValue) return new PstCommand(PstCommandKind.Elevation, 0, el);

        // Queries are tested only after movement, so a text holding both an AZIMUTH value and
        // "AZ?" is taken as a move.
        if (QueryRx().IsMatch(text)) return new PstCommand(PstCommandKind.Query);
        if (QueryElRx().IsMatch(text)) return new PstCommand(PstCommandKind.QueryElevation);
        return default;
    }

    /// <summary>Estrae l'azimut dalla risposta ("AZ:133").</summary>
    public static double? ParseReply(string text)
    {
        // A null reply is matched as an empty string and yields null.
        var m = ReplyRx().Match(text ?? "");
        return m.Success && double.TryParse(m.Groups[1].Value.Replace(',', '.'),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? RotorMath.Normalize(v)
            : null;
    }

    /// <summary>Estrae l'elevazione dalla risposta ("EL:12").</summary>
    public static double? ParseElevationReply(string text)
    {
        var m = ReplyElRx().Match(text ?? "");
        // The elevation reply is returned as read, without normalizing or clamping.
        return m.Success && double.TryParse(m.Groups[1].Value.Replace(',', '.'),
            NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;
    }

    /// <summary>
    /// Su Windows un "ICMP port unreachable" seguito a una risposta verso un
    /// peer già uscito fa fallire la ricezione successiva con SocketException.
    /// SIO_UDP_CONNRESET disattiva questo comportamento.
    /// </summary>
    internal static void NoConnReset(Socket s)
    {
        if (!OperatingSystem.IsWindows()) return;
        const uint IOC_IN = 0x80000000;
        const uint IOC_VENDOR = 0x18000000;
        // Any failure of the socket control call is ignored and the socket keeps its default
        // behaviour.
        try { s.IOControl(unchecked((int)(IOC_IN | IOC_VENDOR | 12)), [0, 0, 0, 0], null); }
        catch (Exception) { /* non supportato su questo sistema */ }
    }
}

/// <summary>
/// Server PST: riceve comandi via UDP e interroga il rotore
/// tramite il callback.
/// </summary>
public sealed class PstServer : IDisposable
{
    private readonly UdpClient _udp;
    private readonly Func<PstCommand, Task> _onCommand;
    private readonly Func<double?> _position;
    /// <summary>
    /// Optional: without it an EL? query is never answered.
    /// </summary>
    private readonly Func<double?>? _elevation;
    private readonly CancellationTokenSource _stop = new();
    private readonly int _replyPort;

    /// <param name="anyAddress">ascolta su tutte le interfacce (LAN).</param>
    /// <param name="elevation">elevazione corrente per rispondere a "EL?".</param>
    public PstServer(int port, Func<PstCommand, Task> onCommand, Func<double?> position,
        bool anyAddress = false, Func<double?>? elevation = null)
    {
        _onCommand = onCommand;
        _position = position;
        _elevation = elevation;
        // Replies to queries are also copied to this port on loopback.
        _replyPort = port + 1;
        // Bound to loopback only, unless anyAddress opens it to all interfaces.
        _udp = new UdpClient(new IPEndPoint(anyAddress ? IPAddress.Any : IPAddress.Loopback, port));
        PstProtocol.NoConnReset(_udp.Client);
        Port = port;
        // The receive loop starts from the constructor and runs until Dispose.
        _ = Task.Run(LoopAsync);
    }

    public int Port { get; }

    private async Task LoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            UdpReceiveResult r;
            // Cancellation or a disposed socket ends the loop; a SocketException only skips to the
            // next receive.
            try { r = await _udp.ReceiveAsync(_stop.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { break; }
            catch (ObjectDisposedException) { break; }
            catch (SocketException) { continue; } // residui di "connection reset"
            // Text that matches no PST form parses to the default command and is dropped below.
            var cmd = PstProtocol.Parse(Encoding.UTF8.GetString(r.Buffer));
            try
            {
                if (cmd.Kind is PstCommandKind.Query or PstCommandKind.QueryElevation)
                {
                    // "AZ?" -> "AZ:xxx", "EL?" -> "EL:xx".
                    var reply = cmd.Kind == PstCommandKind.Query
                        ? _position() is { } az ? PstProtocol.Reply(az) : null
                        : _elevation?.Invoke() is { } el ? PstProtocol.ReplyElevation(el) : null;
                    // No reply is sent when the callback returns null or there is no elevation
                    // callback.
                    if (reply != null)
                    {
                        var bytes = Encoding.ASCII.GetBytes(reply + "\r");
                        // The loopback copy is skipped when the sender already uses the reply
                        // port, so it does not get the same reply twice.
                        await _udp.SendAsync(bytes, r.RemoteEndPoint).ConfigureAwait(false);
                        // La risposta va anche, in locale, sulla porta di risposta (porta + 1).
                        if (r.RemoteEndPoint.Port != _replyPort)
                            await _udp.SendAsync(bytes, new IPEndPoint(IPAddress.Loopback, _replyPort)).ConfigureAwait(false);
                    }
                }
                else if (cmd.Kind != PstCommandKind.None)
                    await _onCommand(cmd).ConfigureAwait(false);
            }
            catch (Exception) { /* comando non eseguibile: la query successiva chiarisce */ }
        }
    }

    public void Dispose()
    {
        // Cancelling and then disposing the socket makes the pending receive throw one of the two
        // exceptions that end the loop.
        _stop.Cancel();
        _udp.Dispose();
    }
}
