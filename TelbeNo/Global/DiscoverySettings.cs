/// <summary>
/// The ports and delay stay zero until they are assigned. Header starts as an empty string rather
/// than null.
/// </summary>
public class DiscoverySettings
{
    public bool CanDiscoverDevice { get; set; } // Can the software discover this device type
    public string Header { get; set; } = ""; // Header string used in the discovery protocol to identify the device type
    public int DelayMs { get; set; } // Time delay between search commands for this device type
    public int RecievePort { get; set; } // UDP port the discovery software will listen on for replies for this device type
    public int SearchPort { get; set; } // UDP port the discovery software will send broadcast search requests to for this device type
}
