// Stands in for the SnmpSharpNet library, which no registry here serves.
// The values that an agent returns in a varbind, each with its BER tag.
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace SnmpSharpNet
{
    /// <summary>
    /// A value as the agent sent it. Types without a class of their own (NULL, Opaque,
    /// noSuchObject, noSuchInstance, endOfMibView) show their content as hex pairs.
    /// </summary>
    public class AsnType
    {
        protected byte[] _data;

        internal AsnType(byte type, byte[] data)
        {
            Type = type;
            _data = data;
        }

        /// <summary>
        /// The BER tag of the value.
        /// </summary>
        public byte Type { get; private set; }

        /// <summary>
        /// The bytes as hex pairs with a space between, such as "00 0C 29".
        /// </summary>
        public override String ToString()
        {
            return String.Join(" ", _data.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Makes the value of the class that fits the tag from the content of a reply.
        /// </summary>
        internal static AsnType Decode(byte tag, byte[] content)
        {
            switch (tag)
            {
                case 0x04: return new OctetString(content);
                case 0x06: return new Oid(content);
                case 0x40: return new IpAddress(new IPAddress(content));
                // INTEGER, Counter32, Gauge32, TimeTicks and Counter64
                case 0x02:
                case 0x41:
                case 0x42:
                case 0x43:
                case 0x46: return new AsnNumber(tag, content);
                default: return new AsnType(tag, content);
            }
        }
    }

    /// <summary>
    /// An INTEGER (signed), or a Counter32, Gauge32, TimeTicks or Counter64 (unsigned).
    /// </summary>
    public class AsnNumber : AsnType
    {
        internal AsnNumber(byte type, byte[] data) : base(type, data)
        {
        }

        public override String ToString()
        {
            long value = Ber.DecodeNumber(_data, Type == 0x02);
            // A Counter64 above the signed range comes back negative and is shown unsigned.
            return Type == 0x46 ? ((ulong)value).ToString() : value.ToString();
        }
    }

    /// <summary>
    /// An OCTET STRING: a community name, or text or bytes from the agent.
    /// </summary>
    public class OctetString : AsnType
    {
        public OctetString(String value) : base(0x04, Encoding.UTF8.GetBytes(value))
        {
        }

        internal OctetString(byte[] data) : base(0x04, data)
        {
        }

        internal byte[] Encode()
        {
            return Ber.Encode(Type, _data);
        }

        /// <summary>
        /// The text when every byte is printable, else the bytes as hex pairs.
        /// </summary>
        public override String ToString()
        {
            if (_data.All(b => (b >= 0x20 && b < 0x7F) || b == '\t' || b == '\r' || b == '\n'))
            {
                return Encoding.ASCII.GetString(_data);
            }
            return base.ToString();
        }
    }

    /// <summary>
    /// An IPv4 address, as the agent of a UdpTarget or as a value.
    /// </summary>
    public class IpAddress : AsnType
    {
        public IpAddress(IPAddress address) : base(0x40, address.GetAddressBytes())
        {
        }

        public static explicit operator IPAddress(IpAddress address)
        {
            return new IPAddress(address._data);
        }

        public override String ToString()
        {
            return ((IPAddress)this).ToString();
        }
    }
}
