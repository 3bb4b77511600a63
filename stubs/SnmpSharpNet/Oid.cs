// Stands in for the SnmpSharpNet library, which no registry here serves.
// An OBJECT IDENTIFIER, such as 1.3.6.1.2.1.1.1.0.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SnmpSharpNet
{
    public class Oid : AsnType
    {
        uint[] _arcs;

        /// <summary>
        /// Reads the dotted form. A leading dot is allowed.
        /// </summary>
        public Oid(String value) : base(0x06, new byte[0])
        {
            _arcs = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
        }

        /// <summary>
        /// Reads the BER content: arcs in base 128, each byte but an arc's last with the top bit
        /// set, and the first two arcs packed as 40 * x + y.
        /// </summary>
        internal Oid(byte[] content) : base(0x06, new byte[0])
        {
            List<uint> arcs = new List<uint>();
            uint arc = 0;
            foreach (byte b in content)
            {
                arc = (arc << 7) | (uint)(b & 0x7F);
                if (b < 0x80)
                {
                    if (arcs.Count == 0)
                    {
                        uint first = Math.Min(arc / 40, 2);
                        arcs.Add(first);
                        arcs.Add(arc - 40 * first);
                    }
                    else
                    {
                        arcs.Add(arc);
                    }
                    arc = 0;
                }
            }
            _arcs = arcs.ToArray();
        }

        public object Clone()
        {
            return new Oid(ToString());
        }

        /// <summary>
        /// True when the other OID lies under this one: it is longer and starts with all of its arcs.
        /// </summary>
        public bool IsRootOf(Oid other)
        {
            return other._arcs.Length > _arcs.Length && _arcs.SequenceEqual(other._arcs.Take(_arcs.Length));
        }

        internal byte[] Encode()
        {
            List<byte> bytes = new List<byte>();
            for (int i = 1; i < _arcs.Length; i++)
            {
                uint arc = (i == 1) ? _arcs[0] * 40 + _arcs[1] : _arcs[i];
                int at = bytes.Count;
                bytes.Add((byte)(arc & 0x7F));
                for (arc >>= 7; arc > 0; arc >>= 7)
                {
                    bytes.Insert(at, (byte)(0x80 | (arc & 0x7F)));
                }
            }
            return Ber.Encode(Type, bytes.ToArray());
        }

        public override String ToString()
        {
            return String.Join(".", _arcs);
        }
    }
}
