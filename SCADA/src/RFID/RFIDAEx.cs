/*
 * Parses an RFID address string into a register range taken from its first and last runs of
 * digits.
 */
using System;
using System.Text.RegularExpressions;

namespace SCADA.RFID
{
    internal static class RFIDAEx
    {
        internal static RegRange RFIDAddrPrase(this string address)
        {
            MatchCollection mc = Regex.Matches(address, "\\d{1,}");
            if (mc.Count <= 0)
            {
                throw new Exception("rfid读写地址设置不正确");
            }
            // "EPC 10-20" gives 10 to 20. A single number gives a range that starts and ends at
            // it. Digits beyond int range make int.Parse throw.
            var iStart = int.Parse(mc[0].Value);
            var iEnd = int.Parse(mc[mc.Count - 1].Value);
            return new RegRange(iStart,iEnd);
        }
    }
}
