// Stands in for the SnmpSharpNet library, which no registry here serves.
// The protocol data unit of a request or a reply, and its variable bindings.
using System.Collections.Generic;

namespace SnmpSharpNet
{
    /// <summary>
    /// The BER tag of each kind of PDU.
    /// </summary>
    public enum PduType : byte
    {
        GetNext = 0xA1,
        GetBulk = 0xA5
    }

    /// <summary>
    /// One variable binding: an OID and its value.
    /// </summary>
    public class Vb
    {
        internal Vb(Oid oid, AsnType value)
        {
            Oid = oid;
            Value = value;
        }

        public Oid Oid { get; private set; }
        public AsnType Value { get; private set; }
    }

    /// <summary>
    /// The variable bindings of a PDU in their order.
    /// </summary>
    public class VbCollection : List<Vb>
    {
        /// <summary>
        /// Adds the OID with a NULL value, as a request carries it.
        /// </summary>
        public void Add(Oid oid)
        {
            Add(new Vb(oid, new AsnType(0x05, new byte[0])));
        }
    }

    public class Pdu
    {
        // How many rows a GetBulk asks for after each OID of the request.
        const int MaxRepetitions = 10;

        public Pdu(PduType type)
        {
            Type = type;
            VbList = new VbCollection();
        }

        public PduType Type { get; private set; }
        public int RequestId { get; set; }
        public int ErrorStatus { get; private set; }
        public int ErrorIndex { get; private set; }
        public VbCollection VbList { get; private set; }

        public int VbCount
        {
            get { return VbList.Count; }
        }

        /// <summary>
        /// Writes the request. A GetBulk carries non-repeaters 0 and max-repetitions where other
        /// PDUs carry the error status and index.
        /// </summary>
        internal byte[] Encode()
        {
            List<byte[]> vbs = new List<byte[]>();
            foreach (Vb vb in VbList)
            {
                vbs.Add(Ber.Encode(0x30, vb.Oid.Encode(), Ber.Encode(vb.Value.Type)));
            }
            return Ber.Encode((byte)Type, Ber.EncodeInteger(RequestId), Ber.EncodeInteger(0),
                Ber.EncodeInteger(Type == PduType.GetBulk ? MaxRepetitions : 0), Ber.Encode(0x30, vbs.ToArray()));
        }

        /// <summary>
        /// Reads a reply PDU from its BER content.
        /// </summary>
        internal static Pdu Decode(PduType type, byte[] content)
        {
            Pdu pdu = new Pdu(type);
            int pos = 0;
            byte tag;
            pdu.RequestId = (int)Ber.DecodeNumber(Ber.Decode(content, ref pos, out tag), true);
            pdu.ErrorStatus = (int)Ber.DecodeNumber(Ber.Decode(content, ref pos, out tag), true);
            pdu.ErrorIndex = (int)Ber.DecodeNumber(Ber.Decode(content, ref pos, out tag), true);
            byte[] list = Ber.Decode(content, ref pos, out tag);
            for (int at = 0; at < list.Length; )
            {
                byte[] vb = Ber.Decode(list, ref at, out tag);
                int vbPos = 0;
                Oid oid = new Oid(Ber.Decode(vb, ref vbPos, out tag));
                byte[] value = Ber.Decode(vb, ref vbPos, out tag);
                pdu.VbList.Add(new Vb(oid, AsnType.Decode(tag, value)));
            }
            return pdu;
        }
    }
}
