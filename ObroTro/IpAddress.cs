/*
 * Holds an IPv4 address as four bytes, built from a byte array, a dotted-decimal string or another
 * instance, and converts implicitly to and from byte[] and string. Equality and hashing compare
 * the four bytes, so two instances parsed from the same text are equal.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace ObroTro
{
    /// <summary>
    /// Custom class for holding IP Address bytes
    /// </summary>
    public class IpAddress : IEquatable<IpAddress>
    {
        /// <summary>
        /// Accepts only four dot-separated groups of one to three digits; the 0 to 255 range is
        /// checked later by Convert.ToByte, not by the pattern.
        /// </summary>
        private const string RegexPattern = @"^(?<first>[0-9]{1,3})\.(?<second>[0-9]{1,3})\.(?<third>[0-9]{1,3})\.(?<fourth>[0-9]{1,3})$";
        private byte[] Bytes { get; } = new byte[4];
        public static IpAddress Localhost
        {
            get { return new IpAddress("127.0.0.1"); }
        }

        /// <summary>
        /// Construct an IP Address from an empty byte array
        /// </summary>
        public IpAddress()
        {
            Bytes = GetBytes("0.0.0.0");
        }

        /// <summary>
        /// The caller's array is kept as is, not copied, so later writes to that array change this
        /// address.
        /// </summary>
        public IpAddress(byte[] ip) 
        {
            if (ip.Length != 4)
            {
                throw new Exception("Cannot initialize IP with byte array of length != 4!");
            }
            Bytes = ip;
        }

        public IpAddress(string ip)
        {
            if (ip == "localhost")
            {
                ip = "127.0.0.1";
            }
            Bytes = GetBytes(ip);
        }
        /// <summary>
        /// Shares the other instance's byte array rather than copying it.
        /// </summary>
        public IpAddress(IpAddress ip)
        {
            Bytes = ip.Bytes;
        }


        /// <summary>
        /// Returns the internal array itself, as ToBytes does.
        /// </summary>
        public static implicit operator byte[](IpAddress ip)
        {
            return ip.Bytes;
        }

        public static implicit operator IpAddress(byte[] bytes)
        {
            return new IpAddress(bytes);
        }

        public static implicit operator string(IpAddress ip)
        {
            return ip.ToString();
        }

        public static implicit operator IpAddress(string ip)
        {
            return new IpAddress(ip);
        }

        public byte[] ToBytes()
        {
            return Bytes;
        }

        public override string ToString()
        {
            return $"{Bytes[0]}.{Bytes[1]}.{Bytes[2]}.{Bytes[3]}";
        }

        private byte[] GetBytes(string ip)
        {
            byte[] ret = new byte[4];
            var regex = new Regex(RegexPattern);
            var match = regex.Match(ip);
            if (match.Success)
            {
                ret[0] = Convert.ToByte(match.Groups["first"].Value);
                ret[1] = Convert.ToByte(match.Groups["second"].Value);
                ret[2] = Convert.ToByte(match.Groups["third"].Value);
                ret[3] = Convert.ToByte(match.Groups["fourth"].Value);
            }
            else
            {
                throw new Exception("IP address \"" + ip + "\" not valid!");
            }
            return ret;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as IpAddress);
        }

        public bool Equals(IpAddress? other)
        {
            return other != null && Bytes.SequenceEqual(other.Bytes);
        }

        /// <summary>
        /// Reads the four bytes as one Int32 in host byte order, so equal addresses always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return BitConverter.ToInt32(Bytes, 0);
        }
    }
}
