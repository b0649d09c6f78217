/*
 * Holds the station's saved options and preset buttons, with defaults for anything a settings file
 * leaves out. Normalize pulls loaded values back into usable ranges in place, and Limits builds
 * the rotor range from Min, Max, Offset and ElMax whenever it is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using LogBook.Core.Settings;
using LogBook.Rotator;

namespace RotoStation
{
    public enum RotorBackend { Simulated, Hamlib }

    public sealed class RotoSettings
    {
        public string Language { get; set; } = "";          // "" = system
        public LogBook.Core.Settings.ThemeMode Theme { get; set; }
        public RotorBackend Backend { get; set; } = RotorBackend.Simulated;
        public int HamlibModel { get; set; } = 603;
        public string Port { get; set; } = "COM3";
        public int Baud { get; set; }
        public double Min { get; set; } = 0;
        public double Max { get; set; } = 360;
        public double Offset { get; set; } = 0;             // degrees added
        public double ElMax { get; set; } = 90;             // top stop (90 or 180)
        public bool Elevation { get; set; } = false;
        public int UdpPort { get; set; } = PstProtocol.DefaultPort;
        public bool Topmost { get; set; } = false;
        public string WindowBounds { get; set; } = "";
        public List<Preset> Presets { get; set; } = DefaultPresets();

        /// <summary>
        /// Computed on each read and kept out of the JSON, so edits to Min, Max, Offset or ElMax
        /// show up at the next read.
        /// </summary>
        [JsonIgnore]
        public RotorLimits Limits => new RotorLimits(Min, Max, Offset, 0, ElMax);

        public static List<Preset> DefaultPresets() => new()
        {
            new Preset { Name = "N",  Bearing = 0 },
            new Preset { Name = "NE", Bearing = 45 },
            new Preset { Name = "E",  Bearing = 90 },
            new Preset { Name = "SE", Bearing = 135 },
            new Preset { Name = "S",  Bearing = 180 },
            new Preset { Name = "SW", Bearing = 225 },
            new Preset { Name = "W",  Bearing = 270 },
            new Preset { Name = "NW", Bearing = 315 },
        };

        /// <summary>
        /// Rewrites bad values instead of rejecting them; six presets, for example, become eight,
        /// with P7 and P8 added at bearing 0.
        /// </summary>
        public void Normalize()
        {
            // Exactly eight presets, whatever an old settings file carried
            // or the user added.
            while (Presets.Count < 8)
                Presets.Add(new Preset { Name = "P" + (Presets.Count + 1), Bearing = 0 });
            if (Presets.Count > 8) Presets = Presets.Take(8).ToList();
            // The span must be 90 to 540 degrees: Min 0 and Max 450 is kept, while Min 0 and Max
            // 60 resets to 0 to 360.
            if (Max - Min < 90 || Max - Min > 540) { Min = 0; Max = 360; }
            if (UdpPort is < 1024 or > 65534) UdpPort = PstProtocol.DefaultPort;
            // An offset of 200 becomes 180.
            Offset = System.Math.Clamp(Offset, -180, 180);
            // Any value other than exactly 180, such as 120, becomes 90.
            if (ElMax != 180) ElMax = 90;
        }
    }

    // A button to a bearing: the name goes on it, the bearing is where it turns.
    public sealed class Preset
    {
        public string Name { get; set; } = "";
        public double Bearing { get; set; }
    }
}
