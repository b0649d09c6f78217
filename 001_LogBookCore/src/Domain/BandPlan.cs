namespace LogBook.Core.Domain;

/// <summary>
/// Fixed band segmentation (2190 m through 23 cm) and the typical frequency
/// per mode kind used when the user first picks a band.
/// </summary>
public static class BandPlan
{
    /// <summary>
    /// Both bounds are inclusive and in hertz.
    /// </summary>
    public sealed record Band(string Name, long LowerHz, long UpperHz);

    /// <summary>
    /// Bands must not overlap, because FromFrequency returns the first band that contains the
    /// frequency.
    /// </summary>
    public static IReadOnlyList<Band> Bands { get; } =
    [
        new("2190m", 135_700L, 137_800L),
        new("630m", 472_000L, 479_000L),
        new("160m", 1_800_000L, 2_000_000L),
        new("80m", 3_500_000L, 4_000_000L),
        new("60m", 5_060_000L, 5_450_000L),
        new("40m", 7_000_000L, 7_300_000L),
        new("30m", 10_100_000L, 10_150_000L),
        new("20m", 14_000_000L, 14_350_000L),
        new("17m", 18_068_000L, 18_168_000L),
        new("15m", 21_000_000L, 21_450_000L),
        new("12m", 24_890_000L, 24_990_000L),
        new("10m", 28_000_000L, 29_700_000L),
        new("6m", 50_000_000L, 54_000_000L),
        new("4m", 70_000_000L, 71_000_000L),
        new("2m", 144_000_000L, 148_000_000L),
        new("1.25m", 222_000_000L, 225_000_000L),
        new("70cm", 420_000_000L, 450_000_000L),
        new("23cm", 1_240_000_000L, 1_300_000_000L),
    ];

    /// <summary>
    /// Tuple order is Digital, CW, Phone. 2190m, 630m, 1.25m and 23cm have no entry and fall back
    /// to the band centre.
    /// </summary>
    private static readonly Dictionary<string, (long Digital, long Cw, long Phone)> Typical =
        new()
        {
            ["160m"] = (1_840_000, 1_830_000, 1_850_000),
            ["80m"]  = (3_573_000, 3_530_000, 3_700_000),
            ["60m"]  = (5_357_000, 5_354_000, 5_363_000),
            ["40m"]  = (7_074_000, 7_025_000, 7_100_000),
            ["30m"]  = (10_136_000, 10_115_000, 10_136_000),
            ["20m"]  = (14_074_000, 14_030_000, 14_200_000),
            ["17m"]  = (18_100_000, 18_080_000, 18_130_000),
            ["15m"]  = (21_074_000, 21_030_000, 21_250_000),
            ["12m"]  = (24_915_000, 24_900_000, 24_950_000),
            ["10m"]  = (28_074_000, 28_030_000, 28_500_000),
            ["6m"]   = (50_313_000, 50_090_000, 50_150_000),
            ["4m"]   = (70_154_000, 70_090_000, 70_200_000),
            ["2m"]   = (144_174_000, 144_050_000, 144_300_000),
            ["70cm"] = (432_174_000, 432_050_000, 432_200_000),
        };

    /// <summary>
    /// The segmentation band containing <paramref name="hz"/>, or <c>null</c>
    /// when the frequency falls outside the plan.
    /// </summary>
    public static string? FromFrequency(long hz) =>
        Bands.FirstOrDefault(b => hz >= b.LowerHz && hz <= b.UpperHz)?.Name;

    /// <summary>
    /// Default TX frequency for a band and mode kind; falls back to the band
    /// center for bands without CW/DIG/PH entries.
    /// </summary>
    public static long? TypicalFrequency(string band, ModeCatalog.ReportKind kind)
    {
        // Band names match case-sensitively here and below. Any kind other than Cw or Digital gets
        // the phone frequency.
        if (Typical.TryGetValue(band, out var t))
            return kind switch
            {
                ModeCatalog.ReportKind.Cw => t.Cw,
                ModeCatalog.ReportKind.Digital => t.Digital,
                _ => t.Phone,
            };
        var b = Bands.FirstOrDefault(x => x.Name == band);
        // Integer division truncates: 630m gives 472_000 + 7_000 / 2 = 475_500. An unknown band
        // gives null.
        return b is null ? null : b.LowerHz + (b.UpperHz - b.LowerHz) / 2;
    }
}
