// A caller of the two libraries:
//   adif <file.adi> [mycall]   QSO count, the standard awards' worked/confirmed, the Cabrillo log
//   turn <bearing> [port]      turns a PST rotor (RotoStation) and reads its azimuth until it arrives
//   stop [port]                stops it
using LogBook.Core.Adif;
using LogBook.Core.Awards;
using LogBook.Core.Cabrillo;
using LogBook.Core.Domain;
using LogBook.Rotator;

// Runs one of three commands chosen by the first argument and returns the process exit code: 0 on
// success, 1 when a turn times out, 2 for unknown or incomplete arguments. "adif" reads an ADIF
// file into QSOs and prints how many were accepted, worked and confirmed counts for each standard
// award, then a Cabrillo log. "turn" sends a bearing to a PST rotor over UDP and polls its azimuth
// until the reply is close enough or 90 seconds pass. "stop" sends a single stop command.
switch (args.FirstOrDefault())
{
    case "adif" when args.Length >= 2:
        Adif(args[1], args.Length > 2 ? args[2] : "N0CALL");
        return 0;
    // The bearing is parsed with the invariant culture, so "12.5" reads the same in every locale.
    // A bearing that does not parse skips this case and falls through to the usage message.
    case "turn" when args.Length >= 2 && double.TryParse(args[1], System.Globalization.CultureInfo.InvariantCulture, out var bearing):
        return await Turn(bearing, Port(2)) ? 0 : 1;
    case "stop":
        using (var client = new PstClient(Port(1)))
            await client.StopAsync();
        return 0;
    default:
        Console.Error.WriteLine("usage: adif <file.adi> [mycall] | turn <bearing> [port] | stop [port]");
        return 2;
}

// The port argument is optional and sits at a different position for each command: index 2 for
// "turn" and index 1 for "stop". When it is missing, PstProtocol.DefaultPort is used.
int Port(int index) => args.Length > index ? int.Parse(args[index]) : PstProtocol.DefaultPort;

static void Adif(string path, string myCall)
{
    // ToQso returns null for a record it rejects, such as one with neither band nor frequency.
    // OfType drops those nulls, so the printed count covers accepted QSOs only.
    var qsos = AdifReader.ReadFile(path).Records
        .Select(r => QsoAdifMapper.ToQso(r, myCall)).OfType<Qso>().ToList();
    Console.WriteLine($"QSOs: {qsos.Count}");

    // Each QSO is flattened into an AwardQso. Reference lists keep only the other station's
    // references (not IsMine), and the confirmation set holds only services whose received status
    // is Yes.
    var awardQsos = qsos.Select(q => new AwardQso(
        q.Callsign, q.Band, q.Mode, q.Dxcc, q.Country, q.CqZone, q.Continent, q.State, q.Gridsquare,
        Refs(q, "IOTA"),
        q.Confirmations.Where(c => c.ReceivedStatus == QslStatus.Yes).Select(c => c.Service).ToHashSet(),
        q.PropMode, Refs(q, "SOTA"), Refs(q, "POTA"), Refs(q, "WWFF"))).ToList();
    // The filter uses the mixed mode class and every confirmation service, so any received QSL
    // counts as a confirmation.
    var filter = new AwardFilter(AwardModeClass.Mixed, Enum.GetValues<ConfirmationService>().ToHashSet());
    // No country database is passed, so the DXCC award has no full entity list and reports only
    // what the log touches.
    foreach (var award in AwardEngine.Standard(null))
    {
        var result = AwardEngine.Compute(award, awardQsos, filter);
        // Open-ended awards such as IOTA or grids have a null Total, so the "of N" part is printed
        // only for awards that have one.
        Console.WriteLine($"{award.Name,-9} worked {result.Worked,4}  confirmed {result.Confirmed,4}"
                          + (result.Total is { } total ? $"  of {total}" : ""));
    }

    Console.WriteLine();
    // The contest name comes from the first QSO's ContestId and is empty when that QSO has none or
    // the log is empty.
    Console.Write(CabrilloWriter.Write(
        new CabrilloHeader { Callsign = myCall, Contest = qsos.FirstOrDefault()?.ContestId ?? "" },
        qsos.Select(QsoAdifMapper.ToRecord).ToList(), new CabrilloOptions()));
}

static List<string> Refs(Qso q, string program) =>
    q.References.Where(r => r.Program == program && !r.IsMine).Select(r => r.Reference).ToList();

static async Task<bool> Turn(double bearing, int port)
{
    using var client = new PstClient(port);
    await client.TurnAsync(bearing);
    // The 90-second deadline is checked before each poll. One poll costs up to the 2-second query
    // wait plus the 1-second pause.
    var until = DateTime.UtcNow.AddSeconds(90);
    while (DateTime.UtcNow < until)
    {
        var azimuth = await client.QueryAsync(TimeSpan.FromSeconds(2));
        // A reply counts as arrived within 1.5 degrees of the bearing, leaving room for the
        // whole-degree rounding. For example, with a bearing of 90.4, a reply of 89 is 1.4 away
        // and ends the loop, while 88 is 2.4 away and keeps it polling.
        Console.WriteLine(azimuth is { } a ? $"azimuth {a:0}" : "no answer");
        // PST replies in whole degrees.
        if (azimuth is { } at && Math.Abs(RotorMath.Normalize(at - bearing + 180) - 180) <= 1.5)
            return true;
        await Task.Delay(1000);
    }
    // Reaching the deadline without a close reply returns false, which the caller turns into exit
    // code 1.
    Console.WriteLine("timed out");
    return false;
}
