using System.Collections.Generic;

/// <summary>
/// DiscoverySettingsList starts as an empty list rather than null, so it can be iterated before any
/// entries exist.
/// </summary>
public class Settings
{
    public bool Enabled { get; set; } // Whether discovery is enabled
    public string SoftwareTitle { get; set; } = ""; // Title including software name and version
    public List<DiscoverySettings> DiscoverySettingsList { get; set; } = new List<DiscoverySettings>(); // List of discovery settings
}
