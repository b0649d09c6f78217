/*
 * Holds one station and operator identity as mutable properties, with a new Id and a creation time
 * assigned whenever an instance is constructed.
 */
namespace LogBook.Core.Domain;

// Station/operator identity.
public class StationProfile
{
    /// <summary>
    /// Version 7 GUIDs carry a millisecond timestamp in their leading bits.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();

    public string ProfileName { get; set; } = string.Empty;

    public string Callsign { get; set; } = string.Empty;
    public string Gridsquare { get; set; } = string.Empty;
    public string? OperatorName { get; set; }
    public string? Email { get; set; }
    public string? City { get; set; }
    public string? Country { get; set; }
    public string? Rig { get; set; }
    public string? Antenna { get; set; }
    public double? PowerW { get; set; }
    public string? LotwStationLocation { get; set; }
    public bool IsDefault { get; set; }
    /// <summary>
    /// Taken in UTC at construction, so a loader can overwrite it.
    /// </summary>
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
}
