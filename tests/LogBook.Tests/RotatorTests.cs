/*
 * Checks the rotator library, from pure bearing arithmetic to live devices. The simulated rotor is
 * driven by a clock the test advances by hand, so movement is checked without waiting. The Hamlib
 * tests load the native libhamlib and use its dummy model 1 and model 603; one of them opens a
 * pseudo-terminal so that open port descriptors can be counted. The PST tests send real UDP
 * datagrams over loopback on free ports and bound every wait with a timeout.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LogBook.Rotator;

namespace LogBook.Tests;

public class RotatorTests
{
    // ---- T1 RotorMath ----------------------------------------------------------------

    [Fact]
    public void Rotor_math_picks_the_nearest_turn_inside_the_travel()
    {
        // From 400 on a 450-degree travel, bearing 30 is reached at 390 rather than 30, because
        // that is nearer; from 100 it is 30. South180 places bearing 270 at -90. An offset of 30
        // puts bearing 10 at 10 - 30 = -20, which is 340. On 0 to 180 travel, bearing 200 is 20
        // past the 180 stop, so the rotor stops there.
        Assert.Equal(390, RotorMath.TargetPosition(30, 400, RotorLimits.North450));
        Assert.Equal(30, RotorMath.TargetPosition(30, 100, RotorLimits.North450));
        Assert.Equal(-90, RotorMath.TargetPosition(270, 0, RotorLimits.South180));
        Assert.Equal(340, RotorMath.TargetPosition(10, 0, new RotorLimits(Offset: 30)));
        // A half turn that cannot reach the bearing stops at the nearer end.
        Assert.Equal(180, RotorMath.TargetPosition(200, 0, new RotorLimits(0, 180)));

        // ToBearing reverses those mappings. Clamp keeps the azimuth inside the travel and the
        // elevation at most 90. CompassPoint wraps, so -160 is read as 200, which is SSW.
        Assert.Equal(270, RotorMath.ToBearing(-90, RotorLimits.South180));
        Assert.Equal(10, RotorMath.ToBearing(340, new RotorLimits(Offset: 30)));
        Assert.Equal(270, RotorMath.Opposite(90));
        Assert.Equal((360, 0, 90), (RotorMath.Clamp(500, RotorLimits.North360), RotorMath.Clamp(-5, RotorLimits.North360), RotorMath.ClampElevation(120, RotorLimits.North360)));
        Assert.Equal(("N", "E", "SSW"), (RotorMath.CompassPoint(359), RotorMath.CompassPoint(100), RotorMath.CompassPoint(-160)));
    }

    // ---- T2 SimulatedRotator ---------------------------------------------------------

    [Fact]
    public async Task Simulated_rotor_turns_and_elevates_at_its_speed_and_stops_where_it_is()
    {
        var now = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The clock lambda reads the local variable now, so each reassignment moves simulated time
        // forward. At 6 degrees per second from 10, five seconds reach 40, and the next 60 seconds
        // end at 100 with no overshoot.
        using var rotor = new SimulatedRotator(RotorLimits.North360, degreesPerSecond: 6, start: 10, clock: () => now);
        await rotor.SetPositionAsync(100);
        now = now.AddSeconds(5);
        Assert.Equal(40, await rotor.GetPositionAsync());
        now = now.AddSeconds(60);
        Assert.Equal(100, await rotor.GetPositionAsync());

        await rotor.SetAzElAsync(0, 30);
        now = now.AddSeconds(2);
        // After 2 seconds, the azimuth has come down 12 degrees to 88. After StopAsync, the
        // position stays where it was however far the clock moves.
        Assert.Equal((88, 6), await rotor.GetAzElAsync());
        await rotor.StopAsync();
        now = now.AddSeconds(10);
        Assert.Equal((88, 6), await rotor.GetAzElAsync());

        // A target of 500 is held at the 360 end of the travel.
        await rotor.SetPositionAsync(500);
        now = now.AddSeconds(100);
        Assert.Equal(360, await rotor.GetPositionAsync());
    }

    // ---- T3 HamlibRotator (Debian's libhamlib4, model 1 is Hamlib's dummy) ----------

    [Fact]
    public async Task Hamlib_lists_models_and_drives_the_dummy_rotator()
    {
        Assert.True(HamlibRotator.Available());
        var models = HamlibRotator.Models();
        Assert.Contains(models, m => m.Id == 603);
        Assert.Contains(models, m => m.Id == 1);

        using var rotor = new HamlibRotator(1, "", 0, RotorLimits.North360, "dummy", elevation: true);
        // Reading before OpenAsync throws. The dummy moves over time, so the test polls for up to
        // 20 seconds.
        await Assert.ThrowsAsync<RotatorException>(() => rotor.GetPositionAsync());
        await rotor.OpenAsync();
        await rotor.SetAzElAsync(12, 20);
        var until = DateTime.UtcNow.AddSeconds(20);
        (double Azimuth, double Elevation) read;
        while ((read = await rotor.GetAzElAsync()) != (12, 20) && DateTime.UtcNow < until)
            await Task.Delay(200);
        Assert.Equal((12, 20), read);
        // The rotor is stopped while still moving toward 400. The position read after the stop
        // must be unchanged half a second later.
        await rotor.SetPositionAsync(400);
        await Task.Delay(300);
        await rotor.StopAsync();
        var stopped = await rotor.GetPositionAsync();
        await Task.Delay(500);
        Assert.Equal(stopped, await rotor.GetPositionAsync());
    }

    [Fact]
    public async Task Hamlib_refuses_an_unknown_model_and_a_missing_port()
    {
        using var unknown = new HamlibRotator(999_999, "", 0, RotorLimits.North360, "x");
        var e = await Assert.ThrowsAsync<RotatorException>(() => unknown.OpenAsync());
        // The error names the unknown model number, and a port failure begins with the port path
        // and a colon.
        Assert.Contains("999999", e.Message);
        using var noPort = new HamlibRotator(603, "/dev/no-such-rotor", 9600, RotorLimits.North360, "x");
        e = await Assert.ThrowsAsync<RotatorException>(() => noPort.OpenAsync());
        Assert.StartsWith("/dev/no-such-rotor: ", e.Message);
    }

    [Fact]
    public async Task Hamlib_opened_again_releases_the_port_it_held()
    {
        var (master, port) = TestApp.OpenPty();
        try
        {
            using var rotor = new HamlibRotator(603, port, 9600, RotorLimits.North360, "x");
            await rotor.OpenAsync();
            // Opening again releases the descriptor from the first open, leaving exactly one.
            // Dispose brings the count to zero. The master side is closed in the finally block
            // whatever happens.
            await rotor.OpenAsync();
            Assert.Equal(1, TestApp.OpenDescriptors(port));
            rotor.Dispose();
            Assert.Equal(0, TestApp.OpenDescriptors(port));
        }
        finally { TestApp.close(master); }
    }

    // ---- T4 PstProtocol and PstServer ------------------------------------------------

    [Fact]
    public void Pst_protocol_parses_commands_and_formats_replies()
    {
        // An azimuth of 370 wraps to 10, and "45,5" reads as 45.5. STOP wins over an azimuth in
        // the same message. Tags match regardless of case, and an elevation of 200 is held at 180.
        // "AZ? EL?" is a full query and "EL?" alone asks for elevation. A signed value such as
        // "+5" makes no command.
        Assert.Equal(new PstCommand(PstCommandKind.Azimuth, 10, 45.5), PstProtocol.Parse("<PST><AZIMUTH>370</AZIMUTH><ELEVATION>45,5</ELEVATION></PST>"));
        Assert.Equal(new PstCommand(PstCommandKind.Stop), PstProtocol.Parse("<PST><STOP>1</STOP><AZIMUTH>10</AZIMUTH></PST>"));
        Assert.Equal(new PstCommand(PstCommandKind.Elevation, 0, 180), PstProtocol.Parse("<pst><elevation>200</elevation></pst>"));
        Assert.Equal(PstCommandKind.Query, PstProtocol.Parse("<PST>AZ? EL?</PST>").Kind);
        Assert.Equal(PstCommandKind.QueryElevation, PstProtocol.Parse("<PST>EL?</PST>").Kind);
        Assert.Equal(PstCommandKind.None, PstProtocol.Parse("<PST><AZIMUTH>+5</AZIMUTH></PST>").Kind);

        // An outgoing azimuth of -10 is sent as 350. Replies are rounded to whole degrees: 123.4
        // becomes 123 and 11.6 becomes 12. Reply parsing allows spaces, lower case and a trailing
        // CR, and any other text gives null.
        Assert.Equal("<PST><AZIMUTH>350</AZIMUTH></PST>", PstProtocol.Azimuth(-10));
        Assert.Equal(("AZ:123", "EL:12"), (PstProtocol.Reply(123.4), PstProtocol.ReplyElevation(11.6)));
        Assert.Equal((133, 12), (PstProtocol.ParseReply(" az : 133\r"), PstProtocol.ParseElevationReply("EL:12")));
        Assert.Null(PstProtocol.ParseReply("OK"));
    }

    [Fact]
    public async Task Pst_server_answers_queries_and_copies_them_to_the_reply_port()
    {
        // The server answers the sender and also copies the reply to port + 1, which is why a
        // listener is bound there. Queries never reach the command callback, and both receives
        // share one 5-second limit.
        var port = TestApp.FreeUdpPort();
        var commands = new ConcurrentQueue<PstCommand>();
        using var server = new PstServer(port, c => { commands.Enqueue(c); return Task.CompletedTask; }, () => 123.4, elevation: () => 12);
        using var replyPort = new UdpClient(new IPEndPoint(IPAddress.Loopback, port + 1));
        using var asker = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        await asker.SendAsync(Encoding.ASCII.GetBytes("<PST>EL?</PST>"), new IPEndPoint(IPAddress.Loopback, port));
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        Assert.Equal("EL:12\r", Encoding.ASCII.GetString((await asker.ReceiveAsync(timeout.Token)).Buffer));
        Assert.Equal("EL:12\r", Encoding.ASCII.GetString((await replyPort.ReceiveAsync(timeout.Token)).Buffer));
        Assert.Empty(commands);
    }

    // ---- T5 PstClient ----------------------------------------------------------------

    [Fact]
    public async Task Pst_client_turns_stops_elevates_and_queries_a_pst_rotor()
    {
        var port = TestApp.FreeUdpPort();
        var commands = new BlockingCollection<PstCommand>();
        using var server = new PstServer(port, c => { commands.Add(c); return Task.CompletedTask; }, () => 123.4);
        using var client = new PstClient(port);

        await client.TurnAsync(90);
        await client.StopAsync();
        await client.ElevateAsync(30);
        // Next waits up to 5 seconds for each command. On a timeout it yields a default command,
        // so the list comparison fails rather than hanging.
        PstCommand Next() => commands.TryTake(out var c, 5000) ? c : default;
        Assert.Equal([new PstCommand(PstCommandKind.Azimuth, 90), new PstCommand(PstCommandKind.Stop), new PstCommand(PstCommandKind.Elevation, 0, 30)],
            [Next(), Next(), Next()]);
        // The server reports 123.4, and the client receives 123 because replies carry whole
        // degrees. With no server on the port, the query gives null once its 300 ms wait ends.
        Assert.Equal(123, await client.QueryAsync(TimeSpan.FromSeconds(5)));

        using var nobody = new PstClient(TestApp.FreeUdpPort());
        Assert.Null(await nobody.QueryAsync(TimeSpan.FromMilliseconds(300)));
    }
}
