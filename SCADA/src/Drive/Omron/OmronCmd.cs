/*
 * Encodes an Omron read or write request as a byte list. The list holds a two-byte command code, a
 * four-byte area and address field, and an item count with its BitConverter bytes reversed (high
 * byte first on a little-endian host). A write then adds its data. A read already marked as coded
 * reuses its stored bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.Drive.Omron
{
    internal class OmronCmd : BaseCmd
    {
        internal List<byte> SrcDst { get; set; }

        internal short CmdIndex { get; set; }

        public override List<byte> Encoding()
        {
            // A coded read returns SendByte as it stands without rebuilding.
            if (IsCoded && DataDirect == DataDirect.Read)
            {
                return SendByte;
            }

            #region 构建请求报文

            List<byte> cmdBytes = new List<byte>();
            List<byte> cmdMark;//命令标识  01 01代表读 01 02代表写
            List<byte> writeAddress = new List<byte> { 0, 0, 0, 0 };//寄存器地址标识
            List<byte> writeData = new List<byte>();//要写入的数据

            //软元件区代码
            OmronAddress omAddr = (OmronAddress)Enum.Parse(typeof(OmronAddress), RegArea.ParentRegArea.AreaName);
            // The area code is the OmronAddress member named like the parent area, and Enum.Parse
            // throws if no member matches.
            writeAddress[0] = (byte)omAddr;

            //扩展元件区、EM代码
            if (omAddr == OmronAddress.E)
            {
                // The EM block is the hex text after the area name's first character, e.g. area
                // E11 gives 0x11, which is at least 0x10, so the code byte becomes 0xE0 + 1 =
                // 0xE1, while block 5 just adds 5 to the code.
                int EMBlock = MsgExtersion.HexToInt(RegArea.AreaName.Substring(1));
                if (EMBlock >= 0x10)
                {
                    writeAddress[0] = (byte)(0xe0 + (EMBlock - 0x10));
                }
                else
                {
                    writeAddress[0] += (byte)EMBlock;
                }
            }

            int regAddress = Address;
            // Addresses in area C are offset by 0x8000.
            if (RegArea.ParentRegArea.AreaName == "C") regAddress = regAddress + 0x8000;

            //位写入
            if (DataDirect == DataDirect.Write && RegArea.RegDataType == RegDataType.Bit)
            {
                // A bit write sends word and bit apart, e.g. bit address 35 gives word bytes 00 02
                // and bit 3.
                writeAddress[1] = (byte)((regAddress / 16 >> 8) & 0xff);//开始的字地址                
                writeAddress[2] = (byte)((regAddress / 16) & 0xff);
                writeAddress[3] = (byte)((regAddress % 16) & 0xff);//位地址

            }
            else//字读写或者位读取
            {
                // Reads and word writes set the 0x80 flag on the area code.
                writeAddress[0] += 0x80;
                if (RegArea.ParentRegArea.AreaName == "E")
                {
                    // E area addresses fill three bytes, and other areas use bytes 1 and 2,
                    // leaving byte 3 at zero.
                    writeAddress[1] = (byte)((regAddress >> 16) & 0xff);
                    writeAddress[2] = (byte)((regAddress >> 8) & 0xff);
                    writeAddress[3] = (byte)(regAddress & 0xff);
                }
                else
                {
                    writeAddress[1] = (byte)((regAddress >> 8) & 0xff);
                    writeAddress[2] = (byte)(regAddress & 0xff);
                }
            }

            //写入或读取数据的个数为
            writeData.AddRange(BitConverter.GetBytes((short)DataLength).Reverse().ToList());
            if (DataDirect == DataDirect.Read)
            {
                cmdMark = new List<byte> { 0x01, 0x01 };//读取命令
            }
            else
            {
                cmdMark = new List<byte> { 0x01, 0x02 };//写入命令            

                // Bit values send only their low byte, and word values are cut to 16 bits and sent
                // in reversed BitConverter order.
                WriteParams.ForEach(t =>
                {
                    if (RegArea.RegDataType == RegDataType.Bit)
                        writeData.Add((byte)(t & 0xff));
                    else
                        writeData.AddRange(BitConverter.GetBytes((short)t).Reverse().ToList());
                });
            }
            // The frame is assembled in a fixed order: command code, address field, then count and
            // data.
            cmdBytes.AddRange(cmdMark);
            cmdBytes.AddRange(writeAddress);
            cmdBytes.AddRange(writeData);
            return cmdBytes;

            #endregion
        }
    }
}
