namespace LogBook.Core.Settings;

using LogBook.Core.Resources;

/// <summary>
/// Resource updates: <c>CTY.DAT</c> (prefixes, areas) plus the club member lists (<see cref="ClubSource"/>)
/// shown on the station card.
/// </summary>
public sealed class ResourceSettings
{
    /// <summary>Club lists.</summary>
    public List<ClubSource> Clubs { get; set; } = DefaultClubs();

    /// <summary>Use the ClubLog "most wanted" list.</summary>
    public bool UseClubLog { get; set; } = true;

    /// <summary>Show LOTW use on the station card and in the QSO entry box.</summary>
    public bool ShowLotw { get; set; } = true;

    /// <summary>Show club memberships on the station card and in the QSO entry box.</summary>
    public bool ShowClubs { get; set; } = true;

    /// <summary>Download the resources once a week.</summary>
    public bool AutoUpdateWeekly { get; set; }

    /// <summary>The built-in club list.</summary>
    public static List<ClubSource> DefaultClubs() => new()
    {
        new() { Name = "SKCC", Url = "https://www.skccgroup.com/search/skcclist.txt", Notes = "skccgroup.com" },
        new() { Name = "CWops", Url = "https://docs.google.com/spreadsheets/d/1Ew8b1WAorFRCixGRsr031atxmS0SsycvmOczS_fDqzc/export?format=csv", Notes = "cwops.org" },
        new() { Name = "FOC", Enabled = false, Notes = "g4foc.org" },
        new() { Name = "FISTS", Enabled = false, Notes = "fists.co.uk" },
        new() { Name = "EPC", Enabled = false, Notes = "eu-psk.club" },
        new() { Name = "AGCW", Enabled = false, Notes = "agcw.de" },
        new() { Name = "HSC", Enabled = false, Notes = "hsc.de.cool" },
        new() { Name = "10-10", Enabled = false, Notes = "ten-ten.org" },
        new() { Name = "DMC", Enabled = false, Notes = "digitalmodesclub.com" },
    };
}
