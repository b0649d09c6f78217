namespace LogBook.Core.Dxcc;

/// <summary>
/// A Club Log exception: a callsign that counts for another entity (and zone, continent or
/// position) than its prefix says, between Start and End.
/// </summary>
public sealed record ClubLogException(
    string Call,
    int Adif,
    string Entity,
    int? CqZone,
    string? Continent,
    double? Latitude,
    double? Longitude,
    DateTime? Start,
    DateTime? End)
{
    /// <summary>
    /// Both ends are inclusive and a null date is an open bound.
    /// </summary>
    public bool Covers(DateTime when) =>
        (Start is null || when >= Start.Value) && (End is null || when <= End.Value);
}
