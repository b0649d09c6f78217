namespace LogBook.Core.Contest;

/// <summary>Duplicate rule of the contest (drives both the dupe check and the score).</summary>
public enum DupeRule { PerBandAndMode, PerBand, Once }

/// <summary>How a contact counts as a multiplier.</summary>
public enum MultiplierKind { None, Dxcc, CqZone, Wpx, Exchange }
