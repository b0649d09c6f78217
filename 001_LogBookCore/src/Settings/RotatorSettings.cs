namespace LogBook.Core.Settings;

/// <summary>
/// Antenna pointing: when to turn the rotator and where its commands are sent.
/// </summary>
public sealed class RotatorSettings
{
    /// <summary>UDP port the rotator datagrams are sent to.</summary>
    public int UdpPort { get; set; } = 12000;

    /// <summary>When a spot is clicked or taken over, point the antenna at its callsign too.</summary>
    public bool TurnOnSpotClick { get; set; } = true;

    /// <summary>While transmitting the bearing command is not sent.</summary>
    public bool HoldWhileTransmitting { get; set; } = true;

    /// <summary>Save the last aimed azimuth.</summary>
    public bool SaveAntennaAzimuth { get; set; } = true;
}
