// Stands in for the SnmpSharpNet library, which no registry here serves.
// The names of the value types, by their BER tag.
using System;

namespace SnmpSharpNet
{
    public static class SnmpConstants
    {
        public const byte SMI_ENDOFMIBVIEW = 0x82;

        public static String GetTypeName(byte type)
        {
            switch (type)
            {
                case 0x02: return "Integer32";
                case 0x04: return "OctetString";
                case 0x05: return "Null";
                case 0x06: return "ObjectId";
                case 0x40: return "IPAddress";
                case 0x41: return "Counter32";
                case 0x42: return "Gauge32";
                case 0x43: return "TimeTicks";
                case 0x44: return "Opaque";
                case 0x46: return "Counter64";
                case 0x80: return "NoSuchObject";
                case 0x81: return "NoSuchInstance";
                case SMI_ENDOFMIBVIEW: return "EndOfMibView";
                default: return "Unknown";
            }
        }
    }
}
