namespace LogBook.Core.Settings;

/// <summary>
/// Rig control (CAT/CI-V): which backend, which rig, on which port and how it is polled.
/// </summary>
public sealed class CatSettings
{
    /// <summary>How the rig is reached.</summary>
    public CatBackend Backend { get; set; }

    /// <summary>The rig model.</summary>
    public string Model { get; set; } = "IC-7300";

    /// <summary>The serial port.</summary>
    public string Port { get; set; } = "";

    /// <summary>Serial speed.</summary>
    public int Baud { get; set; }

    /// <summary>DTR line raised.</summary>
    public bool Dtr { get; set; }

    /// <summary>RTS line raised.</summary>
    public bool Rts { get; set; }

    /// <summary>The rig's CI-V address.</summary>
    public int CivAddress { get; set; } = 0x94;

    /// <summary>The controller's CI-V address.</summary>
    public int ControllerAddress { get; set; } = 0xE0;

    /// <summary>The Hamlib rig model number.</summary>
    public int HamlibModel { get; set; } = 3073;

    /// <summary>Which OmniRig rig (1 or 2).</summary>
    public int OmniRigNumber { get; set; } = 1;

    /// <summary>Polling interval (ms).</summary>
    public int PollMs { get; set; } = 500;

    /// <summary>Connect at program start.</summary>
    public bool AutoConnect { get; set; } = true;

    /// <summary>The mode logged for the rig's data mode.</summary>
    public string DigitalMode { get; set; } = "FT8";
}
