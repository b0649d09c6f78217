namespace LogBook.Core.Contest;

// The per-QSO contest judgement: whether the contact is a dupe, the bands
// already worked, the multiplier key when one is readable, and whether
// that multiplier would be new.
public sealed record ContestCheck(
    bool IsDupe,
    IReadOnlyList<string> WorkedBands,
    string? MultiplierKey,
    bool NewMultiplier);
