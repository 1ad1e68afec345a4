/*
 * Holds a hex PDU string and its length in octets, leaving out the first byte and the octets that
 * byte counts.
 */
using System;

namespace DotNet.GsmModem
{
    public class CodedMessage
    {

        public readonly string PduCode;
        public readonly int Length;

        public CodedMessage(string pduCode)
        {
            PduCode = pduCode;
            // Example: 50 hex characters starting "07" give (50 - 7*2 - 2) / 2 = 17 octets.
            Length = (pduCode.Length - Convert.ToInt32(pduCode.Substring(0, 2), 16) * 2 - 2) / 2;
        }
    }
}
