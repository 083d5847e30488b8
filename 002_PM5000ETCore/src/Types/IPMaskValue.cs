/*
 * Narrows IPAddressValue to IPv4 subnet masks: Masks lists the 33 contiguous masks, one per prefix
 * length from 32 down to 0, and Verify accepts a value only if it equals one of them. Because
 * Verify overrides the base method, the mask check also applies through ICustomType. Storage,
 * parsing, row flagging and events are inherited unchanged.
 */
using System.Linq;
using System.Net;

namespace PM5000ET.Core.Types
{
    public class IPMaskValue : IPAddressValue
    {
        public static readonly IPAddress[] Masks = 
        {
            IPAddress.Parse("255.255.255.255"),
            IPAddress.Parse("255.255.255.254"),
            IPAddress.Parse("255.255.255.252"),
            IPAddress.Parse("255.255.255.248"),
            IPAddress.Parse("255.255.255.240"),
            IPAddress.Parse("255.255.255.224"),
            IPAddress.Parse("255.255.255.192"),
            IPAddress.Parse("255.255.255.128"),
            IPAddress.Parse("255.255.255.000"),
            IPAddress.Parse("255.255.254.000"),
            IPAddress.Parse("255.255.252.000"),
            IPAddress.Parse("255.255.248.000"),
            IPAddress.Parse("255.255.240.000"),
            IPAddress.Parse("255.255.224.000"),
            IPAddress.Parse("255.255.192.000"),
            IPAddress.Parse("255.255.128.000"),
            IPAddress.Parse("255.255.000.000"),
            IPAddress.Parse("255.254.000.000"),
            IPAddress.Parse("255.252.000.000"),
            IPAddress.Parse("255.248.000.000"),
            IPAddress.Parse("255.240.000.000"),
            IPAddress.Parse("255.224.000.000"),
            IPAddress.Parse("255.192.000.000"),
            IPAddress.Parse("255.128.000.000"),
            IPAddress.Parse("255.000.000.000"),
            IPAddress.Parse("254.000.000.000"),
            IPAddress.Parse("252.000.000.000"),
            IPAddress.Parse("248.000.000.000"),
            IPAddress.Parse("240.000.000.000"),
            IPAddress.Parse("224.000.000.000"),
            IPAddress.Parse("192.000.000.000"),
            IPAddress.Parse("128.000.000.000"),
            IPAddress.Parse("000.000.000.000"),
        };

        /// <summary>
        /// Overrides the base Verify, so a call through ICustomType or an IPAddressValue reference
        /// also checks the mask.
        /// </summary>
        public override bool Verify()
        {

            if (!Masks.Any(x => x.Equals(Value)))
                return false;
            return true;
        }

        public void NewInstance(string str)
        {
            // Parse runs before assignment, so bad text throws FormatException and leaves the old
            // value; a valid address that is not a mask is still stored and only Verify rejects
            // it.
            IPAddress mask = IPAddress.Parse(str);
            Value = mask;
        }
    }
}
