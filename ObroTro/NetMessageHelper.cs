/*
 * Converts 16- and 32-bit integers to and from big-endian byte order, reversing the bytes on
 * little-endian hosts and using BitConverter directly otherwise, and builds fixed-length
 * null-padded ASCII fields and byte sub-arrays for message buffers. Readers take a buffer and a
 * start index, while writers return a new array, so a value written with GetBytes reads back
 * unchanged with the matching Get method.
 */
namespace ObroTro
{
    /// <summary>
    /// A class to work with byte conversions on the data fields of I2PTCP Messages,
    /// which use Big-Endian bit order vs. the typical Windows Little-Endian bit order.
    /// </summary>
    public static class NetMessageHelper
    {
        #region Get From Bytes
        /// <summary>
        /// Puts buffer[index] in the high byte: bytes {0x01, 0x02} at index 0 read as 0x0102, which
        /// is 258. The buffer must hold two bytes from index onward or the read throws.
        /// </summary>
        public static short GetInt16FromBytes(byte[] buffer, int index)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt16(new byte[2] { buffer[index + 1], buffer[index] });
            }
            else
            {
                return BitConverter.ToInt16(buffer, index);
            }
        }

        public static ushort GetUInt16FromBytes(byte[] buffer, int index)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt16(new byte[2] { buffer[index + 1], buffer[index] });
            }
            else
            {
                return BitConverter.ToUInt16(buffer, index);
            }
        }

        /// <summary>
        /// Reverses the four bytes before conversion on little-endian hosts, so {0x00, 0x00, 0x01,
        /// 0x00} reads as 256.
        /// </summary>
        public static int GetInt32FromBytes(byte[] buffer, int index)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToInt32(new byte[4] { buffer[index + 3], buffer[index + 2], buffer[index + 1], buffer[index] });
            }
            else
            {
                return BitConverter.ToInt32(buffer, index);
            }
        }

        public static uint GetUInt32FromBytes(byte[] buffer, int index)
        {
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt32(new byte[4] { buffer[index + 3], buffer[index + 2], buffer[index + 1], buffer[index] });
            }
            else
            {
                return BitConverter.ToUInt32(buffer, index);
            }
        }
        #endregion

        #region Get Bytes

        /// <summary>
        /// Swaps the two little-endian bytes so the high byte comes first: 258 becomes {0x01,
        /// 0x02}.
        /// </summary>
        public static byte[] GetBytes(short value)
        {
            byte[] buffer = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                var reorder = buffer[0];
                buffer[0] = buffer[1];
                buffer[1] = reorder;
            }

            return buffer;
        }

        public static byte[] GetBytes(ushort value)
        {
            byte[] buffer = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                var reorder = buffer[0];
                buffer[0] = buffer[1];
                buffer[1] = reorder;
            }

            return buffer;
        }

        /// <summary>
        /// Reverses all four bytes, so 1 becomes {0x00, 0x00, 0x00, 0x01}.
        /// </summary>
        public static byte[] GetBytes(int value)
        {
            byte[] buffer = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                var byte1 = buffer[0];
                var byte2 = buffer[1];
                buffer[0] = buffer[3];
                buffer[1] = buffer[2];
                buffer[2] = byte2;
                buffer[3] = byte1;
            }

            return buffer;
        }

        public static byte[] GetBytes(uint value)
        {
            byte[] buffer = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                var byte1 = buffer[0];
                var byte2 = buffer[1];
                buffer[0] = buffer[3];
                buffer[1] = buffer[2];
                buffer[2] = byte2;
                buffer[3] = byte1;
            }

            return buffer;
        }

        /// <summary>
        /// Get an ASCII byte Array for a string value, padded with nulls to
        /// the specified length. E.g. to have fixed length net fields that
        /// must be marshaled as a byte array instead of a string.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] PaddedASCIIByteArray(string value, int length)
        {
            // Longer strings are cut to length, so for a non-negative length the result is exactly
            // length bytes: "ABCDE" with length 3 gives the bytes of "ABC", and "AB" with length 4
            // gives {0x41, 0x42, 0x00, 0x00}.
            if(value.Length > length)
            {
                value = value.Substring(0, length);
            }

            List<byte> newBuff = new List<byte>();

            // ASCII encoding gives one byte per character and replaces characters outside ASCII
            // with '?'.
            newBuff.AddRange(System.Text.ASCIIEncoding.ASCII.GetBytes(value));

            while(newBuff.Count < length)
            {
                newBuff.Add(0x00);
            }

            return newBuff.ToArray();

        }
        #endregion

        /// <summary>
        /// Copies length bytes beginning at start into a new array; Array.Copy throws if start plus
        /// length runs past the end of original.
        /// </summary>
        public static byte[] ByteArraySubset(byte[] original, int start, int length)
        {
            var subset = new byte[length];
            Array.Copy(original, start, subset, 0, length);
            return subset;
        }
    }
}
