using SCADA.Attr;
using SCADA.Comm;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SCADA.Drive.Siemens.S7Comm
{
    /// <summary>
    /// 西门子S7_1200
    /// </summary>
    [Company("西门子(Siemens)"), DefaultCommWay(typeof(TcpComm), IPAddress = "192.168.0.1", Port = 102), DisplayName("西门子S7-1200/1500"),
     Description("此协议支持西门子S7-1200/1500  系列PLC 以太网默认端口102")]
    public class S7_1200 : S7_200Smart
    {
        protected bool PDUIsUpdate { get; set; }

        public S7_1200(IComm commWay, string address) : this(commWay, 1) { }

        public S7_1200(IComm commWay, int address) : base(commWay, address)
        {
            TargetDevice = "S7-1200 Tcp";
            DeviceAddress = address;
            CodeType = CodeType.Bin;
            ScanCompleted += S7_1200_ScanCompleted;
            // The V areas of the base class are not carried over; DB, DBX, DBB and the like take
            // their place.
            RegAreas = RegAreas.Where(t => !t.AreaName.StartsWith("V")).ToList();
            RegAreas.Add(new RegArea()
            {
                AreaName = "PI",
                RegSample = "PI0.0~PI1.7",
                AreaDescription = "PI寄存器",
                AddressType = AddressType.DEC,
                AddressWidth = AddressWidth.AddressLayoutBit,
                RegDataType = RegDataType.Bit,
                OnceReadCnt = 1024,
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "PIB",
                RegSample = "PIB0~10",
                AreaDescription = "PI寄存器字节",
                AddressType = AddressType.DEC,
                TowByteSeq = TowByteSeq.AB,
                FourByteSeq = FourByteSeq.ABCD,
                OCTByteSeq = OCTByteSeq.ABCDEFGH,
                AddressWidth = AddressWidth.AddressLayoutByte,
                RegDataType = RegDataType.Byte,
                OnceReadCnt = PDUSize - 18,
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "PIW",
                RegSample = "PIW0~10",
                AreaDescription = "PI寄存器双子",
                AddressType = AddressType.DEC,
                AddressWidth = AddressWidth.AddressLayoutInt16,
                RegDataType = RegDataType.Word,
                OnceReadCnt = 1024,
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "PID",
                RegSample = "PID0~10",
                AreaDescription = "PI寄存器双字",
                AddressType = AddressType.DEC,
                OCTByteSeq = OCTByteSeq.ABCDEFGH,
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.DoubleWord,
                OnceReadCnt = PDUSize - 21,
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "DBX",
                RegSample = "DB0.DBX0.0~DBX1.0",
                AreaDescription = "DB块位",
                AddressType = AddressType.DEC,
                AddressWidth = AddressWidth.AddressLayoutBit,
                RegDataType = RegDataType.Bit,
                OnceReadCnt = 1024,
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "DBB",
                RegSample = "DB0.DBB0~10",
                AreaDescription = "DB块字节",
                AddressType = AddressType.DEC,
                TowByteSeq = TowByteSeq.AB,
                FourByteSeq = FourByteSeq.ABCD,
                OCTByteSeq = OCTByteSeq.ABCDEFGH,
                AddressWidth = AddressWidth.AddressLayoutByte,
                RegDataType = RegDataType.Byte,
                OnceReadCnt = PDUSize - 18,
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "DBW",
                RegSample = "DB0.DBW0~10",
                AreaDescription = "DB块字",
                AddressType = AddressType.DEC,
                FourByteSeq = FourByteSeq.ABCD,
                OCTByteSeq = OCTByteSeq.ABCDEFGH,
                AddressWidth = AddressWidth.AddressLayoutInt16,
                RegDataType = RegDataType.Word,
                OnceReadCnt = PDUSize - 19,
                RegRanges = new List<RegRange> { new RegRange(0, 5118) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "DBD",
                RegSample = "DB0.DBD0~10",
                AreaDescription = "DB块双字",
                AddressType = AddressType.DEC,
                OCTByteSeq = OCTByteSeq.ABCDEFGH,
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.DoubleWord,
                OnceReadCnt = PDUSize - 21,
                RegRanges = new List<RegRange> { new RegRange(0, 5116) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "STRING",
                RegSample = "DB0.STRING0[10]",
                AreaDescription = "DB块字符串,STRING0[10] 读取偏移量0,长度为10的字符串",
                AddressType = AddressType.DEC,
                TowByteSeq = TowByteSeq.AB,
                FourByteSeq = FourByteSeq.ABCD,
                OCTByteSeq = OCTByteSeq.ABCDEFGH,
                AddressWidth = AddressWidth.AddressLayoutByte,
                RegDataType = RegDataType.Byte,
                OnceReadCnt = 1,
                ParentRegArea = RegAreas.FirstOrDefault(t => t.AreaName == "DBB"),
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            RegAreas.Add(new RegArea()
            {
                AreaName = "DTL",
                RegSample = "DB0.DTL100",
                AreaDescription = "DB块时间,DTL100 读取偏移量100 的一个日期",
                AddressType = AddressType.DEC,
                TowByteSeq = TowByteSeq.AB,
                FourByteSeq = FourByteSeq.ABCD,
                OCTByteSeq = OCTByteSeq.ABCDEFGH,
                AddressWidth = AddressWidth.AddressLayoutByte,
                RegDataType = RegDataType.Byte,
                OnceReadCnt = 1,
                ParentRegArea = RegAreas.FirstOrDefault(t => t.AreaName == "DBB"),
                RegRanges = new List<RegRange> { new RegRange(0, 5119) }
            });
            // Bit areas are tied to their byte area by name, so PI gets PIB, and the DB word and
            // dword areas are tied to DBB.
            var regAreaNames = RegAreas.ToDictionary(t => t.AreaName);
            foreach (var regArea in RegAreas)
            {
                if (regArea.RegDataType == RegDataType.Bit && regAreaNames.TryGetValue(regArea.AreaName + "B", out RegArea parentRegArea))
                {
                    regArea.ParentRegArea = parentRegArea;
                }
                if (regArea.AreaName == "DBX" || regArea.AreaName == "DBW" || regArea.AreaName == "DBD")
                {
                    regArea.ParentRegArea = regAreaNames["DBB"];
                }
            }
        }
        private void S7_1200_ScanCompleted(object sender, EventArgs e)
        {
            if (PDUIsUpdate)
            {
                // Only registers listened to under their own name are regrouped, since the read
                // chunk sizes hang on the PDU size.
                ListenRanges = GetRegsRange(ListenReg.Where(t => t.Key == t.Value.RegName).ToDictionary(t => t.Key, t => t.Value));
                // Cached commands were built for the old PDU size, so they are all thrown away.
                CmdBuffer.Clear();
                PDUIsUpdate = false;
            }
        }
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            if (SetupComm())
            {
                if (regNameRange.StartsWith("DB"))
                {
                    var cmdName = $"{DeviceID}.{DataDirect.Read}_{regNameRange}";
                    var cmd = GetBufferCmd(cmdName);
                    if (cmd == null)
                    {
                        RegArea regArea = GetRegArea(Regex.Match(regNameRange, @"(STRING|DB[XBWD])").Value);
                        var regName = Regex.Replace(regNameRange, @"DB\d{1,}\.", "");
                        var dbNo = int.Parse(Regex.Match(regNameRange, @"(?<=DB)\d{1,}").Value);
                        RegRange range;
                        if (regArea?.AddressWidth == AddressWidth.AddressLayoutBit)
                        {
                            var s7BitRegRange = regName.S7BitRegRangeParse();
                            // Bit ranges are widened to whole bytes before the request, so
                            // DBX1.3~DBX2.1 asks for bytes 1 and 2, and bits outside the original
                            // range are filtered out after the reply.
                            var alignRange = new RegRange(s7BitRegRange.StartAddr, s7BitRegRange.EndAddr).AddressAlignment(AddressAlignmentType.HEX);
                            cmd = CreateCmd(regArea, alignRange.Min / 8, dbNo, DataDirect.Read, alignRange.RangeLength / 8);
                            range = new RegRange(s7BitRegRange.StartAddr, s7BitRegRange.EndAddr);
                        }
                        else
                        {
                            int length = 0;
                            if (regArea.AreaName == "STRING")
                            {
                                var lenStr = Regex.Matches(Regex.Match(regNameRange, @"(?<=STRING)\S{1,}").Value, @"\d{1,}");
                                var addr = int.Parse(lenStr[0].Value);
                                var maxLen = 200;
                                if (lenStr.Count > 1)
                                {
                                    maxLen = int.Parse(lenStr[1].Value);
                                }
                                else
                                {
                                    // Without an explicit [n] the reply size cannot be known, so a
                                    // STRING address with no length is rejected here and not read
                                    // with the default.
                                    throw new Exception("西门子PLC,STRING类型必须指定长度");
                                }
                                // An S7 STRING carries a two-byte header ahead of its characters,
                                // so a [10] string reads 12 bytes from its start offset.
                                length = maxLen + 2;
                                range = new RegRange(addr, addr + maxLen);
                            }
                            else if (regArea.AreaName == "DTL")
                            {
                                var addr = int.Parse(Regex.Match(regNameRange, @"(?<=DTL)\d{1,}").Value);
                                var len = 12;
                                range = new RegRange(addr, addr + len);
                            }
                            else
                            {
                                range = GetRegRange(regName, AddressType.DEC);
                                var typeLen = (int)regArea.AddressWidth / 8;
                                // Word and dword reads must cover the last register's full width:
                                // DBW0~10 with typeLen 2 reads 10 + 2 = 12 bytes, and DBD0~8 reads
                                // 8 + 4 = 12.
                                length = range.RangeLength - 1 + typeLen;
                            }
                            cmd = CreateCmd(regArea, range.Min, dbNo, DataDirect.Read, length);
                        }
                        cmd.RegArea = regArea;
                        cmd.RegRange = range;
                        CmdBuffer[cmdName] = cmd;
                    }
                    var message = SendCmd(cmd);
                    if (message.ChildRegs != null)
                    {
                        return message.ChildRegs;
                    }
                    var regs = new Dictionary<string, RegInfo>();
                    if (message.ErrorMsg == null)
                    {
                        var data = message.DataBody.ToArray();
                        var dbNo = ((S7CommCmd)cmd).DBNo;
                        if (cmd.RegArea.AddressWidth == AddressWidth.AddressLayoutBit)
                        {
                            var alignRange = cmd.RegRange.AddressAlignment(AddressAlignmentType.HEX);
                            var min = alignRange.Min;
                            var max = alignRange.Max;
                            for (int i = 0; i < data.Length; i++)
                            {
                                for (int bit = 0; bit < 8; bit++)
                                {
                                    var addr = alignRange.Min + i * 8 + bit;
                                    // Only bits inside the range the caller asked for become
                                    // registers; the other bits of the padding bytes are dropped.
                                    if (addr >= cmd.RegRange.Min && addr <= cmd.RegRange.Max)
                                    {
                                        var byteAddr = alignRange.Min / 8 + i;
                                        var regName = $"DB{dbNo}." + cmd.RegArea.AreaName + byteAddr + "." + bit;
                                        var datareg = new S7BitReg(byteAddr, bit);
                                        if (datareg.StartAddress >= min && datareg.StartAddress <= max)
                                        {
                                            regs.Add(regName, new RegInfo(this, regName, cmd.RegArea, datareg.StartAddress) { Value = data[i] >> bit & 1 });
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Seven zero bytes are padded on so the 2-, 4- and 8-byte conversions
                            // near the end of the buffer still have enough bytes; values that run
                            // past the real data are filled with zeros.
                            byte[] retBytes = data.Concat(new byte[7]).ToArray();
                            if (cmd.RegArea.AreaName == "STRING")
                            {

                                // The first two bytes of the reply are taken as S7 string header
                                // bytes: byte 1 is the actual length, and the text starts at byte
                                // 2.
                                var bytes = data.Skip(2).Take(data[1]).ToArray();
                                var regName = $"DB{dbNo}.{cmd.RegArea.AreaName}{cmd.Address}[{cmd.DataLength - 2}]";
                                var reg = new RegInfo(this, regName, cmd.RegArea, cmd.RegRange.Min)
                                {
                                    Value = 0,
                                    Short = 0,
                                    Int32 = 0,
                                    Int64 = 0
                                };
                                var regStr = reg.GetEncoding().GetString(bytes);
                                reg.ASCII = regStr;
                                reg.StringValue = regStr;
                                reg.Comment.StringLength = cmd.DataLength;
                                regs.Add(regName, reg);

                            }
                            else if (cmd.RegArea.AreaName == "DTL")
                            {

                                var bytes = data.Skip(2).Take(data[1]).ToArray();
                                var regName = $"DB{dbNo}.{cmd.RegArea.AreaName}{cmd.Address}";
                                var reg = new RegInfo(this, regName, cmd.RegArea, cmd.RegRange.Min)
                                {
                                    Value = 0,
                                    Short = 0,
                                    Int32 = 0,
                                    Int64 = 0
                                };
                                var regStr = reg.GetEncoding().GetString(bytes);
                                reg.ASCII = regStr;
                                reg.StringValue = regStr;
                                reg.Comment.StringLength = cmd.DataLength;
                                regs.Add(regName, reg);

                            }
                            else
                            {
                                // Each byte offset in the range gives a register, so with word or
                                // dword areas neighbouring names overlap in the bytes they decode.
                                for (int i = 0; i < cmd.RegRange.Max - cmd.RegRange.Min + 1; i++)
                                {
                                    try
                                    {
                                        var regName = $"DB{dbNo}." + cmd.RegArea.AreaName + (cmd.RegRange.Min + i);
                                        int? regByte = null;
                                        if (cmd.RegArea.AddressWidth == AddressWidth.AddressLayoutByte)
                                        {
                                            regByte = data[i];
                                        }
                                        if (cmd.RegArea.AddressWidth == AddressWidth.AddressLayoutInt16)
                                        {
                                            regByte = (data[i] << 8) + data[i + 1];
                                        }
                                        if (cmd.RegArea.AddressWidth == AddressWidth.AddressLayoutInt32)
                                        {
                                            regByte = (data[i] << 24) + (data[i + 1] << 16) + (data[i + 2] << 8) + data[i + 3];
                                        }
                                        var reg = new RegInfo(this, regName, cmd.RegArea, cmd.RegRange.Min + i)
                                        {
                                            Value = regByte,
                                            Short = BitConverter.ToInt16(retBytes.Skip(i).Take(2).Reverse().ToArray(), 0),
                                            Int32 = retBytes.Length > i + 3 ? BitConverter.ToInt32(retBytes.Skip(i).Take(4).Reverse().ToArray(), 0) : 0,
                                            Int64 = retBytes.Length > i + 7 ? BitConverter.ToInt64(retBytes.Skip(i).Take(8).Reverse().ToArray(), 0) : 0
                                        };
                                        regs.Add(regName, reg);
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        // The parsed registers are stored on the message so a later read that
                        // returns the same message can reuse ChildRegs and skip decoding.
                        message.ChildRegs = regs;
                    }
                    return regs;
                }
                else
                {
                    return base.ReadNReg(regNameRange);
                }

            }
            return new Dictionary<string, RegInfo>();
        }

        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            if (SetupComm())
            {
                if (regName.StartsWith("DB"))
                {
                    var cmdName = $"{DeviceID}.{DataDirect.Write}_{regName}";
                    var cmd = GetBufferCmd(cmdName);
                    if (cmd == null)
                    {

                        var regArea = GetRegArea(Regex.Match(regName, @"(STRING|DTL|DB[XBWD])").Value);
                        var dbNo = int.Parse(Regex.Match(regName, @"(?<=DB)\d{1,}").Value);
                        int addr;
                        if (regArea.AreaName == "STRING")
                        {
                            // The write goes one byte past the STRING start, so the max-length
                            // header byte is kept and the first byte written is the actual-length
                            // byte put at the front below.
                            addr = int.Parse(Regex.Match(regName, @"\d{1,}\[\d{1,}").Value.Split('[')[0]) + 1;
                            // Characters stop at the first zero and at 250, and the count is then
                            // put first as the length byte, so "AB" is sent as 2,'A','B'.
                            var list = @params.Take(250).TakeWhile((t) => t != 0).ToList();
                            list.Insert(0, list.Count);
                            @params = list.ToArray();
                        }
                        else if (regArea.AreaName == "DTL")
                        {
                            addr = int.Parse(Regex.Match(regName, @"(?<=DTL)\d{1,}").Value);
                            var list = new List<byte>();
                            // For a DTL the parameters are taken as the ASCII characters of a
                            // date-time text, and are parsed again into the 12-byte big-endian DTL
                            // layout.
                            var tmp = DateTime.Parse(Encoding.ASCII.GetString(@params.Select(t => (byte)t).ToArray()));
                            list.AddRange(BitConverter.GetBytes((Int16)tmp.Year).Reverse());
                            list.Add((byte)tmp.Month);
                            list.Add((byte)tmp.Day);
                            // This byte sits where DTL holds the weekday; it is always written as
                            // 0.
                            list.Add(0);
                            list.Add((byte)tmp.Hour);
                            list.Add((byte)tmp.Minute);
                            list.Add((byte)tmp.Second);
                            // DTL keeps the sub-second part as nanoseconds, so milliseconds are
                            // scaled by 1,000,000 and stored as a big-endian Int32.
                            list.AddRange(BitConverter.GetBytes(tmp.Millisecond * 1000000).Reverse().ToArray());
                            @params = list.Select(t => (int)t).ToArray();
                        }
                        else
                        {
                            var regPar = Regex.Replace(regName, @"DB\d{1,}\.", "");
                            if (regArea.AddressWidth == AddressWidth.AddressLayoutBit)
                            {
                                addr = regPar.S7BitRegParse().StartAddress;
                            }
                            else
                            {
                                addr = TagExtersion.AddrParse(regPar, AddressType.DEC);
                                if (regArea.AddressWidth != AddressWidth.AddressLayoutByte)
                                {
                                    addr = TagExtersion.AddrParse(regPar, AddressType.DEC);
                                    var list = new List<byte>();
                                    for (int i = 0; i < @params.Length; i++)
                                    {
                                        if (regArea.AddressWidth == AddressWidth.AddressLayoutInt16)
                                        {
                                            // BitConverter gives little-endian bytes on this
                                            // platform; the reverse gives the big-endian order the
                                            // PLC expects.
                                            list.AddRange(BitConverter.GetBytes((Int16)@params[i]).Reverse());
                                        }
                                        else if (regArea.AddressWidth == AddressWidth.AddressLayoutInt32)
                                        {
                                            list.AddRange(BitConverter.GetBytes(@params[i]).Reverse());
                                        }
                                    }
                                    @params = list.Select(t => (int)t).ToArray();
                                }
                            }
                        }
                        cmd = CreateCmd(regArea, addr, dbNo, DataDirect.Write, @params.Length);
                    }
                    // Length and data are set after a cache hit too, because a buffered command is
                    // shared by every write to the same register name.
                    cmd.DataLength = @params.Length;
                    cmd.WriteParams = @params.ToList();
                    return SendWriteCmd(cmd);
                }
                else
                {
                    return base.WriteReg(regName, @params);
                }
            }
            return false;
        }

        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {

            if (regName.StartsWith("DB"))
            {
                var key = string.Format("{0}_{1}", regName, length);
                if (!RegLenRegRangeName.TryGetValue(key, out string regName1))
                {
                    RegArea regArea = GetRegArea(Regex.Match(regName, @"(STRING|DTL|DB[XBWD])").Value);
                    var reg = Regex.Replace(regName, @"DB\d{1,}\.", "");
                    if (regArea.RegDataType == RegDataType.Bit)
                    {

                        var _reg = reg.S7BitRegParse();
                        // A bit count is turned into an end address: DBX0.6 with length 4 ends at
                        // bit 9, which is DBX1.1.
                        var rangeLastValue = _reg.StartAddress + length - 1;
                        _reg = new S7BitReg(rangeLastValue / 8, rangeLastValue % 8);
                        regName1 = regName + string.Format("~{0}.{1}", _reg.ByteAddr, _reg.BitAddr);
                    }
                    else if (regArea.AreaName == "STRING")
                    {
                        regName1 = regName;
                    }
                    else
                    {
                        var range = GetRegRange(reg, AddressType.DEC);
                        regName1 = regName + "~" + (range.Min + length - 1);
                    }
                    // Range names built from a register plus length are cached, so repeated reads
                    // skip the regex parsing.
                    RegLenRegRangeName.TryAdd(key, regName1);
                }
                return ReadNReg(regName1);
            }
            return base.ReadNReg(regName, length);
        }


        internal override Dictionary<string, RegInfo> GetRegistersByRangeName(string regNameRange)
        {
            if (string.IsNullOrEmpty(regNameRange))
            {
                return new Dictionary<string, RegInfo>();
            }
            regNameRange = regNameRange.ToUpper();
            if (regNameRange.StartsWith("DB"))
            {
                var reg = new Dictionary<string, RegInfo>();
                var regArea = GetRegArea(Regex.Match(regNameRange, @"(STRING|DTL|DB[XBWD])").Value);
                if (regArea != null)
                {
                    var dbNo = 0;
                    if (int.TryParse(Regex.Match(regNameRange, @"(?<=DB)\d{1,}").Value, out dbNo))
                    {
                        var reg1 = Regex.Replace(regNameRange, @"DB\d{1,}\.", "");
                        if (regArea.RegDataType == RegDataType.Bit)
                        {
                            var range = regNameRange.S7BitRegRangeParse();
                            var min = range.StartReg.StartAddress;
                            var max = range.EndReg.StartAddress;
                            for (var i = 0; i < max - min + 1; i++)
                            {
                                for (int j = 0; j < 8; j++)
                                {
                                    // The byte that holds the bit is named by swapping X for B, so
                                    // DB1.DBX3.2 gets the parent DB1.DBB3.
                                    var regParentName = ($"DB{dbNo}.{regArea.AreaName}" + (range.StartReg.ByteAddr + i)).Replace("X", "B");
                                    var childRegName = $"DB{dbNo}.{regArea.AreaName}" + (range.StartReg.ByteAddr + i) + "." + j;
                                    var childReg = childRegName.S7BitRegParse();
                                    if (childReg.StartAddress >= min && childReg.StartAddress <= max)
                                    {
                                        var regChild = childRegName.S7BitRegParse();
                                        reg.Add(childRegName, new RegInfo(this, childRegName, regArea, regChild.StartAddress)
                                        {
                                            Extend = dbNo,
                                            ParentReg = new RegInfo(this, regParentName, regArea.ParentRegArea, regChild.ByteAddr)
                                            {
                                                Extend = dbNo
                                            }
                                        });
                                    }
                                }
                            }
                        }
                        else if (regArea.AreaName == "STRING")
                        {
                            var regBase = int.Parse(Regex.Match(regNameRange, @"(?<=STRING)\d{1,}").Value);
                            var regLength = int.Parse(Regex.Match(regNameRange, @"(?<=\[)\d{1,}(?=\])").Value);
                            var regInfo = new RegInfo(this, regNameRange, regArea, regBase)
                            {
                                Extend = dbNo,
                            };
                            regInfo.ParentReg = new RegInfo(this, $"DB{dbNo}.DBB{regBase}", regArea.ParentRegArea, regBase)
                            {
                                Comment = regInfo.Comment
                            };
                            regInfo.Comment.ViewType = RegViewType.String;
                            regInfo.Comment.StringLength = regLength;
                            reg.Add(regNameRange, regInfo);

                        }
                        else if (regArea.AreaName == "DTL")
                        {
                            var regBase = int.Parse(Regex.Match(regNameRange, @"(?<=DTL)\d{1,}").Value);
                            var regLength = 12;
                            var regInfo = new RegInfo(this, regNameRange, regArea, regBase)
                            {
                                Extend = dbNo,
                            };
                            regInfo.Comment.ViewType = RegViewType.String;
                            regInfo.Comment.StringLength = 12;
                            regInfo.ParentReg = new RegInfo(this, $"DB{dbNo}.DBB{regBase}", regArea.ParentRegArea, regBase)
                            {
                                Comment = regInfo.Comment
                            };
                            regInfo.Comment.ViewType = RegViewType.String;
                            regInfo.Comment.StringLength = regLength;
                            reg.Add(regNameRange, regInfo);

                        }
                        else
                        {
                            var range = GetRegRange(reg1, AddressType.DEC);
                            // The step comes from the data type bit width, 16 for words and 32 for
                            // double words, giving 2 or 4 bytes a register.
                            int typeLen = (int)regArea.RegDataType / 8;
                            var min = range.Min;
                            var max = range.Max;
                            // Multi-byte registers are moved to even byte offsets, so DBW3~10
                            // gives DBW4, DBW6, DBW8 and DBW10.
                            if (typeLen > 1 && range.Min % 2 != 0)
                            {
                                min = range.Min + (2 - range.Min % 2);
                            }
                            if (typeLen > 1)
                            {
                                max = range.Max - range.Max % 2;
                            }
                            for (var i = 0; i < max - min + 1;)
                            {
                                var tmpRangeMin = min + i;
                                var regName = $"DB{dbNo}.{regArea.AreaName}{tmpRangeMin}";
                                var reg2 = new RegInfo(this, regName, regArea, tmpRangeMin)
                                {
                                    Extend = dbNo
                                };
                                reg.Add(regName, reg2);
                                if (typeLen != 1)
                                {
                                    reg2.ParentReg = new RegInfo(this, $"DB{dbNo}.DBB{tmpRangeMin}", regArea.ParentRegArea, tmpRangeMin)
                                    {
                                        Comment = reg2.Comment,
                                        Extend = reg2.Extend
                                    };
                                }
                                i = i + typeLen;
                            }
                        }
                    }
                    else
                    {
                        // A DB-prefixed name whose block number cannot be parsed is an error and
                        // is not treated as an empty result.
                        throw new Exception("S7协议DBNo 解析错误,寄存器名称是:" + regNameRange);
                    }
                }
                return reg;
            }
            else
            {
                return base.GetRegistersByRangeName(regNameRange);
            }
        }

        protected override bool Handshake()
        {
            // These two-byte values are passed as both TSAP parameters of the connection
            // handshake.
            return Handshake(new List<byte>() { 0x02, 0x01 }, new List<byte>() { 0x02, 0x01 });
        }
        /// <summary>
        /// S7-1200建立通信
        /// </summary>
        protected override bool SetupComm()
        {
            if (ConnectState == ConnectStates.Connected)
            {
                return true;
            }
            if (Handshake())
            {
                bool setup = false;
                var parameter1 = new List<byte> { 0x02, 0xF0, 0x80 };

                // The setup-communication parameter is sent as a fixed request; the PLC answers
                // with the PDU size it accepts.
                var parameter2 = new List<byte> { 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x03, 0xC0 };
                var s7Cmd = new S7CommCmdHeader()
                {
                    ProtocolDataUnit = 0x02,
                    ParameterLength = parameter2.Count,
                    DataLength = 0,
                };
                var msg = new List<byte> { 0x03, 0x00, };
                var dataBody = s7Cmd.Encoding();
                // The TPKT length counts the 4-byte TPKT header and the 3-byte COTP part, hence
                // the 7 added to header and parameters.
                msg.AddRange(BitConverter.GetBytes((Int16)(7 + dataBody.Count + parameter2.Count)).Reverse().ToList());
                msg.AddRange(parameter1);
                msg.AddRange(dataBody);
                msg.AddRange(parameter2);
                lock (Comm)
                {
                    if (Comm.ConnectState != ConnectStates.Connected)
                    {
                        return false;
                    }
                    // The reply length is read from the TPKT header bytes 2-3, minus the 4 bytes
                    // already received.
                    var result = Comm.ReadBytes(msg, new ResponseInfo(ResponseType.LengthAndUnknownLength) { Length = 4, ComputeLengthFromData = (data) => (data[2] << 8) + data[3] - 4 });
                    // Byte 5 of the reply must be the COTP data marker; anything else, including
                    // no reply, leaves the setup failed.
                    if (result?[5] == 0xf0)
                    {
                        setup = true;
                        // The negotiated PDU size is read big-endian from reply bytes 25 and 26.
                        var pduSize = (result[25] << 8) + result[26];
                        if (pduSize != PDUSize)
                        {
                            PDUSize = pduSize;
                            foreach (var item in RegAreas.Where(t => Regex.IsMatch(t.AreaName, @"DB[BWD]")))
                            {
                                if (item.RegDataType == RegDataType.Byte)
                                {
                                    item.OnceReadCnt = PDUSize - 18;
                                }
                                else if (item.RegDataType == RegDataType.Word)
                                {
                                    item.OnceReadCnt = PDUSize - 18 - 2;
                                }
                                else if (item.RegDataType == RegDataType.DoubleWord)
                                {
                                    // The dword limit is aligned to a multiple of 4: for PDU 240,
                                    // 222 - 2 - 4 + 1 gives 217.
                                    item.OnceReadCnt = PDUSize - 18 - (PDUSize - 18) % 4 - 4 + 1;
                                }
                            }
                            // The new per-read limits only come into effect after the running scan
                            // finishes, when listen ranges are rebuilt and cached commands
                            // dropped.
                            PDUIsUpdate = true;
                        }
                    }
                    else
                    {
                        ScadaExtersion.PrintDebugLine(GetType().Name + " " + Comm?.CommInfo + " " + DeviceID + " 在握手时收到的数据长度小于5");
                    }
                }
                return setup;
            }
            return false;
        }

        public override bool WriteMulReg(Dictionary<string, object[]> values, Encoding encoding = null)
        {
            var newValues = new Dictionary<RegInfo, object[]>();
            foreach (var item in values)
            {
                var input = item.Key.ToUpper();
                // A key may be a variable alias or a register name; when neither matches, the
                // upper-cased key itself is used.
                var regName = RegAnnotations.Values.FirstOrDefault(t => t.Variable == item.Key || t.RegName == item.Key)?.RegName ?? input;
                var v = GetRegisters(regName).FirstOrDefault();
                newValues[v.Value] = item.Value;
            }
            //按地址大小排序
            newValues = newValues.OrderBy(t => t.Key.Address).ToDictionary(t => t.Key, t => t.Value);
            var newValues1 = new Dictionary<RegInfo, List<int>>();
            foreach (var item in newValues)
            {
                newValues1[item.Key] = GetWriteByte(item.Key, encoding ?? Encoding.UTF8, item.Value);
            }
            //合并地址连续的寄存器
            foreach (var item in newValues1.GroupBy(t => t.Key.RegArea.AreaName))
            {
                var tmpKeys = item.Select(t => t).OrderBy(t => t.Key.Address).ToList();
                if (tmpKeys.Count > 1)
                {
                    var tmpVi = tmpKeys[0];
                    for (var i = 1; i < tmpKeys.Count; i++)
                    {
                        //合并
                        var tkv = tmpKeys[i];
                        // A register is merged only when it starts just where the block before it
                        // ends and the merged block stays under the area's per-request limit.
                        if (tmpVi.Key.Address + tmpVi.Value.Count == tkv.Key.Address && tmpVi.Value.Count + tkv.Value.Count < tkv.Key.RegArea.OnceReadCnt)
                        {
                            tmpVi.Value.AddRange(tkv.Value);
                            newValues1.Remove(tkv.Key);
                        }
                        else
                        {
                            tmpVi = tmpKeys[i];
                        }
                    }
                }
            }
            var mulBytesDic = new Dictionary<RegInfo, int>();
            foreach (var item in newValues1)
            {
                // The request size of each block is guessed as 16 bytes of overhead plus the data
                // bytes.
                mulBytesDic[item.Key] = 16 + item.Value.Count * ((int)item.Key.RegArea.RegDataType / 8);
            }
            //保证写寄存器不会超过最大长度
            var newValues2 = newValues1.ToList();
            // Blocks are packed into requests until each guessed size reaches the area limit, and
            // every group is sent before the next one is built; the first failed request stops the
            // rest.
            do
            {
                var tmpVs = new Dictionary<RegInfo, List<int>>();
                for (var i = 0; i < newValues2.Count; i++)
                {
                    var kv = newValues2[i];
                    if (newValues1.TryGetValue(kv.Key, out var value))
                    {
                        tmpVs.Add(kv.Key, value);
                        newValues1.Remove(kv.Key);
                        for (var j = 0; j < newValues2.Count; j++)
                        {
                            if (newValues1.ContainsKey(newValues2[j].Key))
                            {
                                var tmpLen = 0;
                                foreach (var item in tmpVs)
                                {
                                    tmpLen += mulBytesDic[item.Key];
                                }
                                if (tmpLen <= newValues2[j].Key.RegArea.OnceReadCnt)
                                {
                                    tmpVs.Add(newValues2[j].Key, newValues1[newValues2[j].Key]);
                                    newValues1.Remove(newValues2[j].Key);
                                }
                            }
                        }
                    }
                }
                var returnValue = WriteMulReg(tmpVs);
                if (!returnValue)
                {
                    return returnValue;
                }
            } while (newValues1.Count > 0);
            return true;
        }

        protected virtual bool WriteMulReg(Dictionary<RegInfo, List<int>> regValues)
        {
            if (SetupComm())
            {
                // The cache key joins every register name, so one set of writes always maps to the
                // same combined command.
                var cmdName = $"{DeviceID}.{DataDirect.Write}_{string.Join("_", regValues.Keys.Select(t => t.RegName))}";
                var cmd = GetBufferCmd(cmdName);
                if (cmd == null)
                {
                    var cmds = new List<S7CommCmd>();
                    foreach (var item in regValues)
                    {
                        if (item.Key.RegName.StartsWith("DB") || item.Key.RegName.StartsWith("STRING"))
                        {
                            var regName = item.Key.RegName;
                            var regArea = GetRegArea(Regex.Match(regName, @"(STRING|DB[XBWD])").Value);
                            var dbNo = int.Parse(Regex.Match(regName, @"(?<=DB)\d{1,}").Value);
                            int addr;
                            if (regArea.AreaName == "STRING")
                            {
                                var tmp = Regex.Match(regName, @"\d{1,}\[\d{1,}").Value.Split('[');
                                // As in single writes, a STRING write starts one byte after its
                                // offset, leaving the max-length byte as it is.
                                addr = int.Parse(tmp[0]) + 1;
                            }
                            else
                            {
                                var regPar = Regex.Replace(regName, @"DB\d{1,}\.", "");
                                if (regArea.AddressWidth == AddressWidth.AddressLayoutBit)
                                {
                                    addr = regPar.S7BitRegParse().StartAddress;
                                }
                                else
                                {
                                    addr = TagExtersion.AddrParse(regPar, AddressType.DEC);
                                }
                            }
                            var subCmd = CreateCmd(regArea, addr, dbNo, DataDirect.Write, item.Value.Count);
                            subCmd.DataLength = item.Value.Count;
                            subCmd.WriteParams = item.Value.ToList();

                            cmds.Add(subCmd);
                        }
                        else
                        {
                            var regArea = GetRegArea(item.Key.RegName);
                            var addr = item.Key.RegName.S7BitRegParse().StartAddress;
                            var subCmd = CreateCmd(regArea, addr, 0, DataDirect.Write, regValues.Count);
                            subCmd.DataLength = item.Value.Count;
                            subCmd.WriteParams = item.Value.ToList();
                            cmds.Add(subCmd);
                        }
                    }
                    cmd = CreateMulWriteCmd(cmds);
                }
                return (bool)SendWriteCmd(cmd);
            }
            return false;
        }
        /// <summary>
        /// 创建S7多寄存器写命令
        /// </summary>
        /// <param name="cmds">要合并写入的子命令</param>
        /// <returns>构造的S7多写命令实例</returns>
        internal S7MulWriteCmd CreateMulWriteCmd(List<S7CommCmd> cmds)
        {
            // 创建S7命令实例
            return new S7MulWriteCmd
            {
                DeviceAddress = DeviceAddress,
                DataDirect = DataDirect.Write,
                S7CommCmds = cmds
            };
        }
    }
}
