/*
 * Builds the byte frame for a reader-head command. The text is the command type name, then
 * optionally the device address as two hex digits, then optionally the address as four hex digits
 * and the length as two. It is converted by ToByteList, followed by any write values, a checksum
 * and an end byte 0x03.
 */
using SCADA.Comm;
using SCADA.Drive;
using System;
using System.Collections.Generic;

namespace SCADA.RFID.PEPPERL_FUCHS
{
    class IQT1_X_R4_V1Cmd:BaseCmd
    {
        public   CommandType CommandType { get; set; }
        public   bool ContainAddress { get; set; }
        public   bool ContainParameter { get; set; }
        public IQT1_X_R4_V1Cmd() { }
        /// <summary>
        /// Example: with ContainParameter set, Address 16 and DataLength 4 append "0010" and "04".
        /// The finished frame is both stored in SendByte and returned.
        /// </summary>
        public override List<byte> Encoding()
        {
            var s = CommandType.ToString();
            if (ContainAddress)
            {
                s += DeviceAddress.ToString("X2");
            }
            if (ContainParameter)
            {
                s += Address.ToString("X4");
                s += DataLength.ToString("X2");
            }

            List<byte> readCmdBytes = s.ToByteList();
            if (DataDirect == DataDirect.Write)
            {
                WriteParams.ForEach(t => readCmdBytes.AddRange(BitConverter.GetBytes(t)));
            }
            // The checksum covers everything appended so far, including write values, and must
            // come before the 0x03 end byte.
            readCmdBytes.Add(readCmdBytes.CheckSum());
            readCmdBytes.Add(0x03);
            SendByte = readCmdBytes;
            return readCmdBytes;
        }
    }
}
