namespace LogBook.Core.Awards;

/// <summary>The awards by the Id that <see cref="AwardEngine.Standard"/> gives them.</summary>
public static class AwardKind
{
    public const string Dxcc = "DXCC";
}
