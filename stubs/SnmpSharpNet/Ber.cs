// Stands in for the SnmpSharpNet library, which no registry here serves.
// The BER encoding and decoding that SNMP messages are written in.
using System;
using System.Collections.Generic;

namespace SnmpSharpNet
{
    internal static class Ber
    {
        /// <summary>
        /// Writes the tag, the length of all parts together and then the parts. The length takes
        /// the short form below 128 bytes, else the long form: 0x80 plus the count of length bytes.
        /// </summary>
        public static byte[] Encode(byte tag, params byte[][] parts)
        {
            List<byte> content = new List<byte>();
            foreach (byte[] part in parts)
            {
                content.AddRange(part);
            }

            List<byte> bytes = new List<byte> { tag };
            if (content.Count < 0x80)
            {
                bytes.Add((byte)content.Count);
            }
            else
            {
                List<byte> length = new List<byte>();
                for (int n = content.Count; n > 0; n >>= 8)
                {
                    length.Insert(0, (byte)n);
                }
                bytes.Add((byte)(0x80 | length.Count));
                bytes.AddRange(length);
            }
            bytes.AddRange(content);
            return bytes.ToArray();
        }

        /// <summary>
        /// Writes an INTEGER in the fewest two's complement bytes, highest byte first.
        /// </summary>
        public static byte[] EncodeInteger(long value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (!((value == 0 && bytes[0] < 0x80) || (value == -1 && bytes[0] >= 0x80)));
            return Encode(0x02, bytes.ToArray());
        }

        /// <summary>
        /// Reads the tag and length at pos and returns the content. pos then stands after it.
        /// </summary>
        public static byte[] Decode(byte[] data, ref int pos, out byte tag)
        {
            tag = data[pos++];
            int length = data[pos++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | data[pos++];
                }
            }
            byte[] content = new byte[length];
            Array.Copy(data, pos, content, 0, length);
            pos += length;
            return content;
        }

        /// <summary>
        /// Reads the content of a number, highest byte first. A signed one (INTEGER) is two's
        /// complement; the counters, gauges and time ticks are unsigned.
        /// </summary>
        public static long DecodeNumber(byte[] content, bool signed)
        {
            long value = (signed && content.Length > 0 && content[0] >= 0x80) ? -1 : 0;
            foreach (byte b in content)
            {
                value = (value << 8) | b;
            }
            return value;
        }
    }
}
