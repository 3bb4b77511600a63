// Stands in for the SnmpSharpNet library, which no registry here serves.
// The SNMP message: version, community and PDU, and the parameters a request is sent with.
namespace SnmpSharpNet
{
    /// <summary>
    /// The protocol version, by the number it is sent as.
    /// </summary>
    public enum SnmpVersion
    {
        Ver1 = 0,
        Ver2 = 1
    }

    public interface IAgentParameters
    {
        SnmpVersion Version { get; }
        OctetString Community { get; }
    }

    public class AgentParameters : IAgentParameters
    {
        public AgentParameters(OctetString community)
        {
            Community = community;
        }

        public SnmpVersion Version { get; set; }
        public OctetString Community { get; private set; }
    }

    public abstract class SnmpPacket
    {
        public Pdu Pdu { get; private set; }

        /// <summary>
        /// Writes the message: a SEQUENCE of the version, the community and the PDU.
        /// </summary>
        internal static byte[] Encode(IAgentParameters param, Pdu pdu)
        {
            return Ber.Encode(0x30, Ber.EncodeInteger((int)param.Version), param.Community.Encode(), pdu.Encode());
        }

        /// <summary>
        /// Reads a reply into the packet class of its version.
        /// </summary>
        internal static SnmpPacket Decode(byte[] data)
        {
            int pos = 0;
            byte tag;
            byte[] message = Ber.Decode(data, ref pos, out tag);
            pos = 0;
            long version = Ber.DecodeNumber(Ber.Decode(message, ref pos, out tag), true);
            Ber.Decode(message, ref pos, out tag);
            byte[] pdu = Ber.Decode(message, ref pos, out tag);

            SnmpPacket packet = (version == (int)SnmpVersion.Ver1) ? (SnmpPacket)new SnmpV1Packet() : new SnmpV2Packet();
            packet.Pdu = Pdu.Decode((PduType)tag, pdu);
            return packet;
        }
    }

    public class SnmpV1Packet : SnmpPacket
    {
    }

    public class SnmpV2Packet : SnmpPacket
    {
    }
}
