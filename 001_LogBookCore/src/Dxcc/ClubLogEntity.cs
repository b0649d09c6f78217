namespace LogBook.Core.Dxcc;

/// <summary>
/// One DXCC entity of the Club Log cty.xml catalogue, keyed by its ADIF number. Deleted entities
/// stay listed with Deleted set.
/// </summary>
public sealed record ClubLogEntity(
    int Adif,
    string Name,
    string Prefix,
    bool Deleted,
    int? CqZone,
    string? Continent,
    double? Latitude,
    double? Longitude);
