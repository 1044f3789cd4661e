/*
 * Plain settings objects: an on/off flag and title, plus a list of discovery entries, each holding
 * a header, a delay and two ports.
 */
using System;
using System.Collections.Generic;

namespace TelbeNo
{
public class Settings
{ 
    public bool Enabled { get; set; } 
    public string SoftwareTitle { get; set; } = String.Empty;
    /// <summary>
    /// Starts as an empty list rather than null, so it can be iterated before anything is added.
    /// </summary>
    public List<DiscoverySettings> DiscoverySettingsList { get; set; } = new List<DiscoverySettings>();
}

public class DiscoverySettings
{
    public bool CanDiscoverDevice { get; set; }
    public string Header { get; set; } = String.Empty;
    public int DelayMs { get; set; }
    public int ReceivePort { get; set; }
    public int SearchPort { get; set; }
}
}
