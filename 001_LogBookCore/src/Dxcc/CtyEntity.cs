/*
 * Immutable records for a catalogued entity, and for a match that pairs an entity with its own
 * zones, continent and position.
 */
namespace LogBook.Core.Dxcc;

public sealed record CtyEntity(
    string Name,
    string PrimaryPrefix,
    int? Dxcc,
    string Continent,
    int CqZone,
    int ItuZone,
    double Latitude,
    double Longitude,
    double UtcOffset);

/// <summary>
/// These fields sit beside Entity's own, so a match can hold values that differ from those in
/// Entity.
/// </summary>
public sealed record CtyMatch(
    CtyEntity Entity,
    int CqZone,
    int ItuZone,
    string Continent,
    double Latitude,
    double Longitude);
