/*
 * Lets clients match and replace replies by sender IPv4 address text.
 */
namespace ObroTro.Discovery;

public interface IDiscoveryResponse
{
    string IPV4AddressStr { get; set; }
}
