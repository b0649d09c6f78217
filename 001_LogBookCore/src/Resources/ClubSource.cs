namespace LogBook.Core.Resources;

/// <summary>
/// Where to fetch a club roster: a url and the 1-based
/// columns holding the callsign and the club number (0 = detect).
/// </summary>
public sealed class ClubSource
{
    public string Name { get; set; } = "";
    public string Url { get; set; } = "";
    public int CallColumn { get; set; } = 0;
    public int NumberColumn { get; set; } = 0;
    public bool Enabled { get; set; } = true;
    public string Notes { get; set; } = "";

    /// <summary>Copy of this source.</summary>
    public ClubSource Clone() => (ClubSource)MemberwiseClone();
}
