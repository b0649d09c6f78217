/*
 * Checks the core library area by area, each test building its input in memory or in a fresh
 * temporary folder. The areas are: ADIF reading and writing, mapping ADIF records to QSOs and
 * back, award counting, Cabrillo lines, contest dupes and multipliers, band plan and frequency
 * text, DXCC lookup with and without Club Log data, club rosters, settings and secrets storage,
 * configuration backups, worked statistics, callsign and locator checks, and the localizer.
 * Time-based results are pinned to a fixed UTC midnight, so the expected values never depend on
 * the current time.
 */
using System.ComponentModel;
using LogBook.Core.Adif;
using LogBook.Core.Awards;
using LogBook.Core.Cabrillo;
using LogBook.Core.Contest;
using LogBook.Core.Domain;
using LogBook.Core.Dxcc;
using LogBook.Core.Localization;
using LogBook.Core.Resources;
using LogBook.Core.Settings;
using LogBook.Core.Stats;
using LogBook.Core.Validation;

namespace LogBook.Tests;

public class CoreTests
{
    /// <summary>
    /// A UTC midnight that the ADIF test data's date parses to. Expected times are written as hours
    /// and minutes added to it.
    /// </summary>
    private static readonly DateTime Jan5 = new(2024, 1, 5, 0, 0, 0, DateTimeKind.Utc);

    private static string TempFolder()
    {
        // A new GUID in every folder name means no two tests, or two runs, share files.
        var dir = Path.Combine(Path.GetTempPath(), "logbook-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // ---- C1 ADIF ---------------------------------------------------------------------

    [Fact]
    public void Adif_round_trips_and_formats_fields()
    {
        // The tag before EOH becomes a header field, and lower-case tag names are read as upper
        // case. The ":D" type marker after a length is accepted. The second, empty EOR adds no
        // record, which is why Single passes.
        var doc = AdifReader.Parse("Log\n<ADIF_VER:5>3.1.4 <EOH>\n<call:4>K1AB <NAME:6>Müller <QSO_DATE:8:D>20240105<EOR><EOR>");
        Assert.Equal("3.1.4", doc.Header["ADIF_VER"]);
        var rec = Assert.Single(doc.Records);
        Assert.Equal("K1AB", rec.Get("CALL"));
        Assert.Equal("Müller", rec.Get("name"));
        // A length in UTF-8 bytes: the emoji is four bytes and the next field stays whole.
        var emoji = Assert.Single(AdifReader.Parse("<NAME:4>😀<CALL:4>K1AB<EOR>").Records);
        Assert.Equal(("😀", "K1AB"), (emoji.Get("NAME"), emoji.Get("CALL")));

        // Writing the record out and reading it back must give the same fields. They are compared
        // after sorting by key, because the writer's field order is not the reader's.
        var text = new StringWriter();
        AdifWriter.Write(text, doc.Records, "1.0", Jan5);
        var back = Assert.Single(AdifReader.Parse(text.ToString()).Records);
        Assert.Equal(rec.OrderBy(kv => kv.Key), back.OrderBy(kv => kv.Key));

        // Title turns an underscore name into capitalised words. Display shows an 8-digit date as
        // year-month-day and a 6-digit time with colons, and returns text it cannot read
        // unchanged.
        Assert.Equal("Srx String", AdifFields.Title("SRX_STRING"));
        Assert.Equal("2024-01-05", AdifFields.Display("QSO_DATE_OFF", "20240105"));
        Assert.Equal("12:30:45", AdifFields.Display("TIME_ON", "123045"));
        Assert.Equal("abc", AdifFields.Display("TIME_ON", "abc"));
    }

    // ---- C2 QSO mapping --------------------------------------------------------------

    [Fact]
    public void Qso_mapping_keeps_confirmations_references_and_unknown_fields()
    {
        var records = AdifReader.Parse(CoreData.Adif).Records;
        // The lower-case own call is stored upper-cased. FREQ 14.025 MHz becomes 14,025,000 Hz,
        // and the date plus TIME_ON 1200 becomes 12:00 UTC.
        var q = QsoAdifMapper.ToQso(records[0], "ik2xyz")!;
        Assert.Equal(Jan5.AddHours(12), q.QsoStartUtc);
        Assert.Equal(14_025_000, q.FrequencyHz);
        Assert.Equal("IK2XYZ", q.StationCallsign);
        var lotw = Assert.Single(q.Confirmations);
        Assert.Equal((ConfirmationService.Lotw, QslStatus.Yes), (lotw.Service, lotw.ReceivedStatus));
        Assert.Equal(("IOTA", "NA-001"), (q.References.Single().Program, q.References.Single().Reference));

        // Writing the record back gives LOTW_QSL_SENT as "N" even though only the received flag
        // was read. The IOTA reference stays upper-cased, the unknown APP_X field survives, and
        // FREQ is written with six decimals.
        var r = QsoAdifMapper.ToRecord(q);
        Assert.Equal(("Y", "N", "NA-001", "abc"), (r["LOTW_QSL_RCVD"], r["LOTW_QSL_SENT"], r["IOTA"], r["APP_X"]));
        Assert.Equal("14.025000", r["FREQ"]);
        Assert.Equal("CW", r["MODE"]);
    }

    [Fact]
    public void Qso_end_time_is_only_what_the_record_has()
    {
        // The first record has no TIME_OFF. Its end time stays null, and no off-date or off-time
        // fields are invented when it is written back.
        var records = AdifReader.Parse(CoreData.Adif).Records;
        var noEnd = QsoAdifMapper.ToQso(records[0], "IK2XYZ")!;
        Assert.Null(noEnd.QsoEndUtc);
        var written = QsoAdifMapper.ToRecord(noEnd);
        Assert.False(written.ContainsKey("TIME_OFF"));
        Assert.False(written.ContainsKey("QSO_DATE_OFF"));

        // TIME_OFF 124500 gives 12:45 on the QSO date. The mode USB is mapped to SSB, with USB
        // moved into the submode.
        var withEnd = QsoAdifMapper.ToQso(records[1], "IK2XYZ")!;
        Assert.Equal(Jan5.AddHours(12).AddMinutes(45), withEnd.QsoEndUtc);
        Assert.Equal(("SSB", "USB"), (withEnd.Mode, withEnd.Submode));
    }

    [Fact]
    public void Qso_without_band_or_frequency_is_rejected_and_band_comes_from_frequency()
    {
        // The record has neither BAND nor FREQ, so it is rejected. Adding FREQ 7.030 lets the band
        // be derived as 40m, and TIME_ON 2460 (minute 60) is rejected again.
        var noBand = AdifReader.Parse("<CALL:4>K1AB <QSO_DATE:8>20240105 <TIME_ON:4>1200 <MODE:2>CW <EOR>").Records[0];
        Assert.Null(QsoAdifMapper.ToQso(noBand, "X"));
        noBand["FREQ"] = "7.030";
        Assert.Equal("40m", QsoAdifMapper.ToQso(noBand, "X")!.Band);
        noBand["TIME_ON"] = "2460";
        Assert.Null(QsoAdifMapper.ToQso(noBand, "X"));
    }

    // ---- C3 Awards -------------------------------------------------------------------

    private static readonly HashSet<ConfirmationService> LotwOnly = [ConfirmationService.Lotw];

    /// <summary>
    /// The arguments are callsign, band, mode, DXCC number, country, CQ zone, continent, state,
    /// grid, IOTA references and confirmations. The Canadian QSO is confirmed by LoTW, the US 40m
    /// QSO has no confirmation, and the US 20m QSO is confirmed only by eQSL.
    /// </summary>
    private static List<AwardQso> AwardLog() =>
    [
        new("VE3AB", "20m", "CW", 1, null, 5, "NA", null, null, ["na-001"], new HashSet<ConfirmationService> { ConfirmationService.Lotw }),
        new("K1AB", "40m", "SSB", 291, null, 5, "NA", "CT", "fn31ab", [], new HashSet<ConfirmationService>()),
        new("K1AB", "20m", "FT8", 291, null, 5, "NA", "CT", null, [], new HashSet<ConfirmationService> { ConfirmationService.Eqsl }),
    ];

    [Fact]
    public void Awards_count_worked_and_confirmed_keys_per_band()
    {
        var awards = AwardEngine.Standard(CoreData.Cty(withClubLog: true));
        var dxcc = awards.Single(a => a.Id == new AwardSettings().Award);
        // With LoTW only, 2 entities are worked but only Canada is confirmed, because the US eQSL
        // does not pass the filter. The total is 3 live entities, with the deleted one excluded.
        // The rows also list unworked Italy, and the names are the title-cased Club Log names.
        var r = AwardEngine.Compute(dxcc, AwardLog(), new AwardFilter(default, LotwOnly));
        Assert.Equal((2, 1, 3), (r.Worked, r.Confirmed, r.Total));
        Assert.Equal(["Canada", "Italy", "United States Of America"], r.Rows.Select(x => x.Label));
        var band = AwardEngine.Bands.ToList();
        // Per-band results are found by each band's position in AwardEngine.Bands. On 20m, Canada
        // and the US are worked and Canada is confirmed; on 40m, only the US is worked.
        Assert.Equal((2, 1), (r.ByBand[band.IndexOf("20m")].Worked, r.ByBand[band.IndexOf("20m")].Confirmed));
        Assert.Equal((1, 0), r.ByBand[band.IndexOf("40m")]);

        // A copy of the 40m QSO with a null mode is added. Under the CW class only the Canadian
        // QSO counts, so a mode-less QSO is not taken as CW.
        var cw = AwardEngine.Compute(dxcc, [.. AwardLog(), AwardLog()[1] with { Mode = null }], new AwardFilter(AwardModeClass.Cw, LotwOnly));
        Assert.Equal((1, 1), (cw.Worked, cw.Confirmed));
    }

    [Fact]
    public void Open_ended_awards_have_no_total_and_name_their_stations()
    {
        var awards = AwardEngine.Standard(null);
        // The IOTA key is normalised to "NA-001", and the row is labelled with the station's call.
        // Open-ended awards give a null Total.
        var iota = AwardEngine.Compute(awards.Single(a => a.Id == "IOTA"), AwardLog(), new AwardFilter(AwardModeClass.Mixed, LotwOnly));
        Assert.Null(iota.Total);
        var row = Assert.Single(iota.Rows);
        Assert.Equal(("NA-001", "VE3AB", WorkedState.Confirmed), (row.Key, row.Label, row.State));

        // The grid key is cut to four upper-case characters. WAS counts the single state worked
        // out of 50.
        var grid = AwardEngine.Compute(awards.Single(a => a.Id == "GRID"), AwardLog(), new AwardFilter(AwardModeClass.Mixed, LotwOnly));
        Assert.Equal(("FN31", (int?)null), (grid.Rows.Single().Key, grid.Total));
        var was = AwardEngine.Compute(awards.Single(a => a.Id == "WAS"), AwardLog(), new AwardFilter(AwardModeClass.Mixed, LotwOnly));
        Assert.Equal((1, 50), (was.Worked, was.Total));
        // Without country data the DXCC report lists only what the log touches.
        Assert.Null(awards.Single(a => a.Id == "DXCC").All);
    }

    [Fact]
    public void Wpx_prefixes_and_references_normalise()
    {
        // A digit after the slash replaces the call's digit. A prefix before the slash gets a 0
        // appended, "/P" is ignored, and a call with no digit gets its first two letters plus 0.
        Assert.Equal("W4", WpxPrefix.Of("W1ABC/4"));
        Assert.Equal("F0", WpxPrefix.Of("F/G3ABC"));
        Assert.Equal("G3", WpxPrefix.Of("G3ABC/P"));
        Assert.Equal("AB0", WpxPrefix.Of("ABC"));
        // IOTA references are zero-padded to three digits. A POTA reference loses everything from
        // '@' on. USB falls in the phone class.
        Assert.Equal("EU-005", Reference.Iota("eu5"));
        Assert.Equal("K-0001", Reference.Pota("k-0001@W1AW"));
        Assert.Equal(AwardModeClass.Phone, AwardEngine.ClassOf("USB"));
    }

    // ---- C4 Cabrillo -----------------------------------------------------------------

    [Fact]
    public void Cabrillo_writes_header_and_fixed_width_qso_lines()
    {
        var records = AdifReader.Parse(CoreData.Adif).Records;
        // Contest and call are upper-cased, and lines end in CRLF. No overlay line is written when
        // none is set. The 40m record has no FREQ, and its line shows 7000 kHz with PH for phone.
        // The first record has no sent string, so it gets serial 001 after RST 599. The second
        // sends its STX_STRING and receives both an RST and its SRX_STRING. The last element is
        // empty because the text ends with CRLF.
        var text = CabrilloWriter.Write(new CabrilloHeader { Contest = "cq-ww-ssb", Callsign = "ik2xyz" }, records, new CabrilloOptions());
        var lines = text.Split("\r\n");
        Assert.Equal("START-OF-LOG: 3.0", lines[0]);
        Assert.Contains("CONTEST: CQ-WW-SSB", lines);
        Assert.DoesNotContain(lines, l => l.StartsWith("CATEGORY-OVERLAY"));
        Assert.Contains("QSO: 14025 CW 2024-01-05 1200 IK2XYZ        599 001    VE3AB         599", lines);
        Assert.Contains("QSO:  7000 PH 2024-01-05 1230 IK2XYZ        59  CT     K1AB          59  59", lines);
        Assert.Equal("END-OF-LOG:", lines[^2]);

        // A serial passed directly with NoRst prints as "5" without padding and drops the RST
        // columns on both sides.
        var serial = CabrilloWriter.QsoLine(records[0], "IK2XYZ", new CabrilloOptions { SentKind = SentExchangeKind.Serial, NoRst = true }, 5);
        Assert.Equal("QSO: 14025 CW 2024-01-05 1200 IK2XYZ        5      VE3AB", serial);
    }

    // ---- C5 Contest ------------------------------------------------------------------

    private static ContestQso Cq(string call, string band, string mode, int minute, int dxcc) =>
        new(call, band, mode, Jan5.AddHours(10).AddMinutes(minute), null, dxcc, null);

    [Fact]
    public void Contest_session_finds_dupes_multipliers_and_rate()
    {
        // Under PerBandAndMode, a dupe needs the same call, band and mode; call and band match
        // regardless of case. WorkedBands lists the call's bands in order. The multiplier key is
        // the DXCC number as text, and multipliers are counted per band. Check does not add the
        // QSO, so Multipliers stays at the 3 band-entity pairs loaded: US and Canada on 20m, US on
        // 40m.
        var session = new ContestSession(new ContestSettings { Dupes = DupeRule.PerBandAndMode });
        session.Load([Cq("K1AB", "40m", "CW", 20, 291), Cq("K1AB", "20m", "CW", 0, 291), Cq("VE3AB", "20m", "CW", 5, 1)]);

        var dupe = session.Check(Cq("k1ab", "20M", "CW", 30, 291));
        Assert.True(dupe.IsDupe);
        Assert.Equal(["20m", "40m"], dupe.WorkedBands);
        Assert.Equal(("291", false), (dupe.MultiplierKey, dupe.NewMultiplier));
        Assert.False(session.Check(Cq("K1AB", "20m", "PH", 30, 291)).IsDupe);
        Assert.True(session.Check(Cq("DL1AA", "15m", "CW", 30, 230)).NewMultiplier);
        Assert.True(session.Check(Cq("VE3AB", "15m", "CW", 30, 1)).NewMultiplier); // per band

        Assert.Equal(3, session.Multipliers);
        // Three QSOs fall in the 30 minutes ending at 10:20 (10:00, 10:05 and 10:20), which gives
        // a rate of 6 per hour.
        Assert.Equal(6, session.Rate(Jan5.AddHours(10).AddMinutes(20), 30));
        Assert.Equal([("20m", 2), ("40m", 1)], session.PerBand());
        Assert.Equal("007", ContestSession.Serial(7));

        // The settings object is live. After switching to Once, any earlier QSO with the call is a
        // dupe, whatever the band or mode.
        session.Settings.Dupes = DupeRule.Once;
        Assert.True(session.Check(Cq("K1AB", "15m", "PH", 30, 291)).IsDupe);
    }

    // ---- C6 Band plan, frequency, modes, upload keys ---------------------------------

    [Fact]
    public void Bands_frequencies_modes_and_upload_keys()
    {
        // A frequency outside every band gives null. The typical CW frequency is 7,025 kHz on 40m
        // and 475.5 kHz on 630m.
        Assert.Equal("20m", BandPlan.FromFrequency(14_074_000));
        Assert.Null(BandPlan.FromFrequency(13_000_000));
        Assert.Equal(7_025_000, BandPlan.TypicalFrequency("40m", ModeCatalog.ReportKind.Cw));
        Assert.Equal(475_500, BandPlan.TypicalFrequency("630m", ModeCatalog.ReportKind.Cw));

        // A comma is a decimal mark, and in "1.296,2" the dot groups thousands, giving 1,296,200
        // Hz. A bare "7074" is read as kHz. Zero gives null. FormatDisplay's text parses back to
        // the same value, and FormatMHz keeps at least three decimals, using a fourth only when it
        // is needed.
        Assert.Equal(144_305_000, Frequency.ParseToHz("144,305"));
        Assert.Equal(7_074_000, Frequency.ParseToHz("7074"));
        Assert.Equal(1_296_200, Frequency.ParseToHz("1.296,2"));
        Assert.Null(Frequency.ParseToHz("0"));
        Assert.Equal("144.305,000", Frequency.FormatDisplay(144_305_000));
        Assert.Equal(472_000, Frequency.ParseToHz(Frequency.FormatDisplay(472_000)));
        Assert.Equal("144.710", Frequency.FormatMHz(144_710_000));
        Assert.Equal("14.0745", Frequency.FormatMHz(14_074_500));

        // A blank submode becomes null. FT4 is filed as the MFSK mode with submode FT4. The
        // default report for FT8 is "-10".
        Assert.Equal(("MFSK", "FT4"), ModeCatalog.Normalize("ft4", null));
        Assert.Equal(("FT8", (string?)null), ModeCatalog.Normalize("FT8", " "));
        Assert.Equal("-10", ModeCatalog.Find("ft8")!.DefaultRst);
        Assert.Equal("LSB", ModeCatalog.SidebandFor(7_100_000));
        Assert.Equal("USB", ModeCatalog.SidebandFor(5_357_000));

        // The upload key trims and upper-cases the call, cuts the time to the minute (the 59
        // seconds vanish), and upper-cases the band. Describe shows the submode in place of the
        // mode.
        var qso = new Qso { Callsign = " k1ab", QsoStartUtc = Jan5.AddHours(12).AddSeconds(59), Band = "40m", Mode = "SSB", Submode = "USB" };
        Assert.Equal("K1AB|202401051200|40M|SSB|USB", UploadKey.Of(qso));
        Assert.Equal("K1AB 2024-01-05 12:00 40M USB", UploadKey.Describe(UploadKey.Of(qso)));
    }

    // ---- C7 DXCC lookup --------------------------------------------------------------

    [Fact]
    public void Cty_dat_resolves_prefixes_exact_calls_and_suffixes()
    {
        // Lookups ignore case. An exact-call entry overrides the zones, and a "/P" suffix is
        // ignored. A prefix before the slash decides the entity, and a maritime-mobile call
        // resolves to no entity.
        var db = CoreData.Cty(withClubLog: false);
        var ve = db.Lookup("ve3abc")!;
        Assert.Equal(("Canada", 5, 9, "NA", -78.75), (ve.Entity.Name, ve.CqZone, ve.ItuZone, ve.Continent, ve.Longitude));
        Assert.Equal((2, 4), (db.Lookup("VE2EM")!.CqZone, db.Lookup("VE2EM")!.ItuZone));
        Assert.Equal("United States", db.Lookup("W1AW/P")!.Entity.Name);
        Assert.Equal("Italy", db.Lookup("I/W1AW")!.Entity.Name);
        Assert.Null(db.Lookup("IK2ABC/MM"));
        Assert.Equal(3, db.EntityCount);

        // The CSV form carries the DXCC number, which the second-prefix lookup returns.
        var csv = CtyDatabase.Parse("VE,Canada,1,NA,5,9,44.35,78.75,5.0,VE VA;\n", csv: true);
        Assert.Equal(1, csv.Lookup("VA3X")!.Entity.Dxcc);
    }

    [Fact]
    public void Club_log_exceptions_invalid_operations_and_zones_apply_in_their_dates()
    {
        var db = CoreData.Cty(withClubLog: true);
        // The exception's range includes its last second. The lookup at that moment uses the
        // exception.
        var inside = db.Lookup("KC4AAA", new DateTime(2020, 12, 31, 23, 59, 59, DateTimeKind.Utc))!;
        // The exception names Canada, and the cty.dat entity of that name answers, ITU zone included.
        Assert.Equal(("Canada", 9, "NA"), (inside.Entity.Name, inside.ItuZone, inside.Continent));
        // One second after the range ends, the call resolves by its prefix again.
        Assert.Equal("United States", db.Lookup("KC4AAA", new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc))!.Entity.Name);

        // An invalid operation also matches a portable form of the call, but only inside its
        // range. The zone exception has no dates, so it always applies.
        Assert.True(db.IsInvalidOperation("W1BAD/P", new DateTime(2021, 1, 15, 0, 0, 0, DateTimeKind.Utc)));
        Assert.False(db.IsInvalidOperation("W1BAD", new DateTime(2021, 2, 1, 0, 0, 0, DateTimeKind.Utc)));
        Assert.Equal(4, db.Lookup("K1ZZ")!.CqZone);
        Assert.Equal((1, 1), (db.ClubLog!.ExceptionCount, db.ClubLog.InvalidCount));

        var exception = new ClubLogException("X", 1, "", null, null, null, null, Jan5, Jan5.AddDays(1));
        // Both ends of the range are covered, and one second past the end is not.
        Assert.True(exception.Covers(Jan5) && exception.Covers(Jan5.AddDays(1)));
        Assert.False(exception.Covers(Jan5.AddDays(1).AddSeconds(1)));
        Assert.Throws<InvalidDataException>(() => ClubLogCty.Load(new MemoryStream("<other/>"u8.ToArray())));
    }

    // ---- C8 Club rosters and LoTW ----------------------------------------------------

    [Fact]
    public void Rosters_and_lotw_users_find_home_calls()
    {
        // Lines starting with '#' are skipped, and tab or comma separates call from number. Calls
        // are upper-cased, and the first row for a repeated call is the one kept. A line that is
        // not a call is dropped. Member strips portable prefixes and suffixes before looking up.
        var roster = ClubRoster.Parse("SKCC", "# members\nK1ABC\t1234\nik2xyz,567A\nK1ABC\t9\nnot a call\n");
        Assert.Equal(2, roster.Count);
        Assert.Equal("1234", roster.Member("K1ABC/P"));
        Assert.Equal("567A", roster.Member("F/IK2XYZ"));
        Assert.Null(roster.Member("W1AW"));
        // In HTML, script contents are ignored and table cells give the call and number. ToText
        // writes them back tab-separated.
        var html = ClubRoster.Parse("FOC", "<html><script>K9XX</script><table><tr><td>G3ABC</td><td>#12</td></tr></table>");
        Assert.Equal("G3ABC\t#12", html.ToText());

        // The header row is skipped, and a "/M" suffix is stripped before lookup. The first line's
        // date and time are returned.
        var lotw = LotwUsers.Parse("call,date,time\nK1ABC,2024-01-02,10:00:00\nK1ABC,2023-01-01\n");
        Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0, DateTimeKind.Utc), lotw.LastUpload("K1ABC/M"));
        Assert.Null(lotw.LastUpload("W1AW"));
        Assert.Equal(["F/IK2ABC", "IK2ABC"], CallVariants.Of("f/ik2abc"));
    }

    // ---- C9 Settings, secrets, backups -----------------------------------------------

    [Fact]
    public void Settings_store_saves_loads_and_sets_a_broken_file_aside()
    {
        // The nested Rotator setting survives the save and load. An award never set loads as the
        // DXCC default.
        var store = new SettingsStore(TempFolder());
        store.Save(new AppSettings { Language = "it", Theme = ThemeMode.Dark, Rotator = { UdpPort = 12345 } });
        var loaded = store.Load();
        Assert.Equal(("it", ThemeMode.Dark, 12345), (loaded.Language, loaded.Theme, loaded.Rotator.UdpPort));
        Assert.Equal(AwardKind.Dxcc, loaded.Awards.Award);

        // Unreadable JSON loads as default settings, with an empty language, and the bad file is
        // set aside under a ".broken" name.
        File.WriteAllText(store.SettingsPath, "{ broken");
        Assert.Equal("", store.Load().Language);
        Assert.True(File.Exists(store.SettingsPath + ".broken"));
    }

    [Fact]
    public void Secrets_live_in_private_files_and_an_empty_value_deletes()
    {
        var folder = TempFolder();
        var secrets = new SecretStore(folder);
        secrets.Set("qrz/pass", "s3cret");
        Assert.Equal("s3cret", secrets.Get("qrz/pass"));
        var file = Assert.Single(Directory.GetFiles(folder));
        // On Unix, the secret's file is readable and writable by its owner only.
        if (!OperatingSystem.IsWindows()) Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(file));
        secrets.Set("qrz/pass", "");
        Assert.Null(secrets.Get("qrz/pass"));
    }

    [Fact]
    public void Config_backup_is_created_staged_applied_at_start_and_places_the_log()
    {
        // Create packs settings, layouts and the log snapshot into a zip, and ReadInfo reports the
        // call and whether a log is inside. A file that is not a backup gives null.
        var store = new SettingsStore(TempFolder());
        store.Save(new AppSettings { Language = "it" });
        Directory.CreateDirectory(store.LayoutFolder);
        File.WriteAllText(Path.Combine(store.LayoutFolder, "main.json"), "{}");
        var snapshot = Path.Combine(store.DataFolder, "snapshot.sqlite");
        File.WriteAllText(snapshot, "log v1");
        var zip = Path.Combine(store.BackupFolder, "b.zip");
        ConfigBackup.Create(zip, store, new ConfigBackupInfo { Callsign = "IK2XYZ" }, snapshot);
        Assert.Equal(("IK2XYZ", true), (ConfigBackup.ReadInfo(zip)!.Callsign, ConfigBackup.ReadInfo(zip)!.HasLog));
        Assert.Null(ConfigBackup.ReadInfo(snapshot));

        // The settings and layout are changed after the backup so that the restore has something
        // to undo. Stage only marks the backup as pending.
        store.Save(new AppSettings { Language = "de" });
        File.Delete(Path.Combine(store.LayoutFolder, "main.json"));
        ConfigBackup.Stage(zip, store, withLog: true);
        Assert.True(ConfigBackup.HasPending(store));

        var now = new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Utc);
        // ApplyPending restores settings and layout, and first saves the current state in a
        // "before-restore-" folder named from the apply time. It returns the log to place
        // afterwards.
        var log = ConfigBackup.ApplyPending(store, now);
        Assert.True(ConfigBackup.LastApplied);
        Assert.False(ConfigBackup.HasPending(store));
        Assert.Equal("it", store.Load().Language);
        Assert.True(File.Exists(Path.Combine(store.LayoutFolder, "main.json")));
        var before = Path.Combine(store.BackupFolder, "before-restore-20240203-040506");
        Assert.Contains("\"de\"", File.ReadAllText(Path.Combine(before, "settings.json")));

        File.WriteAllText(store.DefaultDatabasePath, "log v2");
        // PlaceLog puts the backup's log at the database path and moves the current database into
        // the same before-restore folder.
        ConfigBackup.PlaceLog(log!, store.DefaultDatabasePath, store, now);
        Assert.Equal("log v1", File.ReadAllText(store.DefaultDatabasePath));
        Assert.Equal("log v2", File.ReadAllText(Path.Combine(before, "logbook.sqlite")));
    }

    [Fact]
    public void Logbook_entries_are_the_same_log_by_file_or_server()
    {
        // Two SQLite entries are the same log when their full paths match, ignoring case; the
        // relative path resolves against the current folder. MySQL entries compare host and
        // database ignoring case, and different kinds never match.
        var local = new LogbookEntry { Kind = DatabaseKind.Sqlite, SqlitePath = "log.sqlite" };
        Assert.True(local.SameLog(new LogbookEntry { Kind = DatabaseKind.Sqlite, SqlitePath = Path.GetFullPath("LOG.sqlite") }));
        Assert.False(local.SameLog(new LogbookEntry { Kind = DatabaseKind.Sqlite, SqlitePath = "other.sqlite" }));
        var remote = new LogbookEntry { Kind = DatabaseKind.MySql, Host = "db", Database = "log", SqlitePath = "log.sqlite" };
        Assert.True(remote.SameLog(new LogbookEntry { Kind = DatabaseKind.MySql, Host = "DB", Database = "LOG" }));
        Assert.False(remote.SameLog(local));
    }

    // ---- C10 Worked statistics and spot needs ----------------------------------------

    [Fact]
    public void Worked_stats_and_spot_needs()
    {
        var lotw = new HashSet<ConfirmationService> { ConfirmationService.Lotw };
        // The call and CW are already in the list, and 20m appears through the second QSO, so
        // nothing is new except the grid. Only the first QSO carries a LoTW confirmation.
        var stats = WorkedStats.Compute("K1AB", "20m", "CW",
            [new WorkedQso("K1AB", "40m", "CW", null, lotw), new WorkedQso("W1XX", "20m", "SSB", null, new HashSet<ConfirmationService>())],
            []);
        Assert.Equal((false, false, false, (bool?)true), (stats.NewOne, stats.NewBand, stats.NewMode, stats.NewGrid));
        Assert.Equal((WorkedState.Confirmed, WorkedState.Worked, WorkedState.Confirmed), stats.ByService[ConfirmationService.Lotw]);
        Assert.Equal(new BandCell("40m", WorkedState.Confirmed, true), stats.Grid["CW"][3]);
        Assert.True(WorkedStats.Compute("K1AB", "20m", "CW", [], null!).NewOne);
        // An earlier QSO with no mode does not count as the mode worked.
        Assert.True(WorkedStats.Compute("K1AB", "20m", "CW", [new WorkedQso("K1AB", "20m", null, null, lotw)], []).NewMode);

        // Judge compares call, band and mode with the one entry, ignoring case in call and
        // country. The same call, band and mode is a dupe. The same country gives NewBand on
        // another band, NewMode on another mode, or Confirmed when the entry is confirmed. An
        // unseen country is NewOne, and an empty country is Unknown.
        var index = WorkedIndex.Build([new WorkedIndex.Entry("K1AB", "USA", "20m", "CW", true)]);
        Assert.Equal(SpotNeed.Dupe, index.Judge("k1ab", "USA", "20m", "CW"));
        Assert.Equal(SpotNeed.NewBand, index.Judge("W1X", "usa", "40m", "CW"));
        Assert.Equal(SpotNeed.NewMode, index.Judge("W1X", "USA", "20m", "SSB"));
        Assert.Equal(SpotNeed.Confirmed, index.Judge("W1X", "USA", "20m", "CW"));
        Assert.Equal(SpotNeed.NewOne, index.Judge("DL1A", "Germany", "20m", "CW"));
        Assert.Equal(SpotNeed.Unknown, index.Judge("DL1A", "", "20m", "CW"));
    }

    // ---- C11 Callsigns and locators --------------------------------------------------

    [Fact]
    public void Callsigns_and_locators_validate_and_locators_give_coordinates()
    {
        // Surrounding spaces and a "/p" suffix are accepted, as is a call starting with a digit. A
        // question mark or an inner space fails. A locator needs an even number of characters.
        Assert.True(CallsignValidator.IsValid(" ik2abc/p "));
        Assert.True(CallsignValidator.IsValid("3DA0XX"));
        Assert.False(CallsignValidator.IsValid("QRZ?"));
        Assert.False(CallsignValidator.IsValid("BAD BAD"));
        Assert.True(MaidenheadLocator.IsValid("jn45ab12"));
        Assert.False(MaidenheadLocator.IsValid("JN45A"));
        // The coordinates are the centre of the square or subsquare. JN45 starts at longitude 8
        // and latitude 45; the square is 2 by 1 degrees, so its centre is (45.5, 9.0). Subsquare
        // "ab" is 5 by 2.5 minutes, so the centre is 8 + 2.5/60 = 8.0417 and 45 + 2.5/60 + 1.25/60
        // = 45.0625. Letters past R are out of range.
        Assert.Equal((45.5, 9.0), MaidenheadLocator.ToCoordinates("JN45"));
        var (lat, lon) = MaidenheadLocator.ToCoordinates("JN45ab");
        Assert.Equal((45.0625, 8.0417), (Math.Round(lat, 4), Math.Round(lon, 4)));
        Assert.Throws<ArgumentException>(() => MaidenheadLocator.ToCoordinates("ZZ99"));
    }

    // ---- C12 Localizer ---------------------------------------------------------------

    [Fact]
    public void Localizer_lists_catalogs_falls_back_and_notifies_a_switch()
    {
        var shipped = TempFolder();
        var user = TempFolder();
        File.WriteAllText(Path.Combine(shipped, "en.json"), """{"language.name":"English","a":"A","b":"B {0}"}""");
        File.WriteAllText(Path.Combine(shipped, "it.json"), """{"language.name":"Italiano","a":"A it"}""");
        File.WriteAllText(Path.Combine(user, "de.json"), """{"language.name":"Deutsch","a":"A de"}""");
        File.WriteAllText(Path.Combine(user, "xx.json"), "not json");
        var loc = new Localizer(shipped, user);

        // Languages from both folders are listed by code. Each is named by its "language.name"
        // entry, and a file that is not JSON is named by its code. English is active at the start.
        Assert.Equal(["de:Deutsch", "en:English", "it:Italiano", "xx:xx"], loc.AvailableLanguages().Select(l => l.Code + ":" + l.Name));
        Assert.Equal("A", loc["a"]);
        var changed = new List<string?>();
        ((INotifyPropertyChanged)loc).PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        loc.SetLanguage("it");
        // Switching language raises "Item[]", so anything bound to the indexer reads it again.
        Assert.Contains("Item[]", changed);
        // A key missing from Italian falls back to the English text. A key missing everywhere
        // comes back as the key itself.
        Assert.Equal(("it", "A it", "B 5", "missing"), (loc.CurrentLanguage, loc["a"], loc.Format("b", 5), loc["missing"]));
        loc.SetLanguage("de");
        Assert.Equal("A de", loc["a"]);
    }
}
