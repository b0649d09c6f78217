/*
 * Holds the operator's contest setup as settable properties with defaults: DXCC multipliers
 * counted per band, and serial numbers starting at 1.
 */
namespace LogBook.Core.Contest;

// The operator's contest setup.
public sealed class ContestSettings
{
    public string Contest { get; set; } = "";
    public bool FixedExchange { get; set; }
    public string SentFixed { get; set; } = "";
    public string ReceivedLabel { get; set; } = "";
    public DupeRule Dupes { get; set; }
    public int NextSerial { get; set; } = 1;
    public MultiplierKind Multiplier { get; set; } = MultiplierKind.Dxcc;
    public bool MultiplierPerBand { get; set; } = true;
    /// <summary>
    /// Null leaves the contest start time unset.
    /// </summary>
    public DateTime? StartUtc { get; set; }
}
