namespace LogBook.Core.Settings;

using LogBook.Core.Awards;
using LogBook.Core.Domain;

/// <summary>
/// Award calculation: which award, what counts, and which confirmation methods are accepted
/// (<see cref="Valid"/>).
/// </summary>
public sealed class AwardSettings
{
    /// <summary>The award calculated (see <see cref="AwardKind"/>).</summary>
    public string Award { get; set; } = AwardKind.Dxcc;

    /// <summary>What counts: all modes together, or separately.</summary>
    public AwardModeClass ModeClass { get; set; }

    /// <summary>The accepted confirmation methods.</summary>
    public List<ConfirmationService> Valid { get; set; } = new();

    /// <summary>What the table shows.</summary>
    public int Show { get; set; }
}
