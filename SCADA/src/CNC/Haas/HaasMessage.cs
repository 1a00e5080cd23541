using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
namespace SCADA.CNC.Haas
{
    public class HaasMessage : Drive.BaseMessage
    {
        internal string cmd;
        internal string Value { get; set; }

        public HaasMessage(BaseDevice device, RegArea regArea) : base(device, regArea)
        {
        }

        public override void Decoding(List<byte> responseMsg)
        {
            // ASCII yields one char per byte, so this drops the reply's last byte. An empty reply
            // gives an empty string.
            string str = System.Text.Encoding.ASCII.GetString(responseMsg.ToArray()).Substring(0, Math.Max(0, responseMsg.Count - 1)).Trim();
            if(str.EndsWith("\u0017"))
            {
                str = str.Substring(0, str.Length - 1);
            }
            // Removes every such sequence anywhere in the text, not only a leading one.
            str = str.Replace("\r\n\u0002","");

            MessageStr = str;
            var values = Regex.Split(str, ",");
            if (values.Length > 1)
            {
                // For "A, B, 12.5" the split gives three parts, and Value becomes "12.5".
                Value = Regex.Split(str, @",")[values.Length - 1].Trim();
            }
            else Value = values[0];
        }
    }
}
