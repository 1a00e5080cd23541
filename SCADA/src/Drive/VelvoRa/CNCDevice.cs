/*
 * Reads status values from a controller over a text protocol. ReadNReg maps a register name to a
 * CNCCmd of Group, Type and Addr. ReadValue sends that command, reads up to a "%%" terminator, and
 * the stripped text becomes the value of one RegInfo. X and Y are bit inputs and outputs, PARAM
 * goes through a fixed address table, and MODEL, ALARM and EMG each read one fixed address.
 * GetRegistersByRangeName lists the names a range expands to, with SERVO using octal names; writes
 * are not supported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using SCADA;
using SCADA.Attr;
using SCADA.Comm;


namespace SCADA.Drive.VelvoRa
{
    [DisplayName("恒远驱动器")]
    [Description("恒远驱动器通信")]
    [DefaultCommWay(typeof(TcpComm), Port = 10000)]
    public class CNCDevice : BaseProtocol
    {
        public CNCDevice(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        public CNCDevice(IComm commWay, int addr) : base(commWay, addr)
        {
            // Every area accepts addresses 0 to 25 and reads one value per command; only X and Y
            // are bit areas.
            RegAreas.Add(new RegArea { AreaName = "X", AreaDescription = "输入继电器(X)", RegDataType = RegDataType.Bit, AddressWidth = AddressWidth.AddressLayoutBit, OnceReadCnt = 1, RegSample = "X1", RegRanges = new List<RegRange> { new RegRange(0, 25) } }); //输入继电器
            RegAreas.Add(new RegArea { AreaName = "Y", AreaDescription = "输出继电器(Y)", RegDataType = RegDataType.Bit, AddressWidth = AddressWidth.AddressLayoutBit, OnceReadCnt = 1, RegSample = "Y0", RegRanges = new List<RegRange> { new RegRange(0, 25) } }); //输出继电器
            RegAreas.Add(new RegArea { AreaName = "MODEL", AreaDescription = "MODEL", RegDataType = RegDataType.Word, AddressWidth = AddressWidth.AddressLayoutInt32, OnceReadCnt = 1, RegSample = "MODEL", RegRanges = new List<RegRange> { new RegRange(0, 25) } });
            RegAreas.Add(new RegArea { AreaName = "ALARM", AreaDescription = "ALARM", RegDataType = RegDataType.Word, AddressWidth = AddressWidth.AddressLayoutInt32, OnceReadCnt = 1, RegSample = "ALARM", RegRanges = new List<RegRange> { new RegRange(0, 25) } });
            RegAreas.Add(new RegArea { AreaName = "EMG", AreaDescription = "EMG", RegDataType = RegDataType.Word, AddressWidth = AddressWidth.AddressLayoutInt32, OnceReadCnt = 1, RegSample = "EMG", RegRanges = new List<RegRange> { new RegRange(0, 25) } });
            RegAreas.Add(new RegArea { AreaName = "PARAM", AreaDescription = "PARAM", RegDataType = RegDataType.Word, AddressWidth = AddressWidth.AddressLayoutInt32, OnceReadCnt = 1, RegSample = "PARAM", RegRanges = new List<RegRange> { new RegRange(0, 25) } });
            RegAreas.Add(new RegArea { AreaName = "SERVO", AreaDescription = "SERVO", RegDataType = RegDataType.Word, AddressWidth = AddressWidth.AddressLayoutInt32, OnceReadCnt = 1, RegSample = "SERVO", RegRanges = new List<RegRange> { new RegRange(0, 25) } });
        }

        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            var regArea = regNameRange.AreaParse();

            var addrRange = regNameRange.RangeParse(AddressType.DEC);

            var regInfos = new Dictionary<string, RegInfo>();

            CNCCmd cmd = new CNCCmd();

            // Only addrRange.Min is used, so a range name reads just its first register.
            if (regArea == "X" || regArea == "Y"|| regArea == "PARAM")
            {
                if (regArea == "PARAM")
                {
                    cmd.Group = "";
                    cmd.Type = "3";
                    // Only PARAM1 to PARAM11 have table entries, and PARAM3 sends Addr 0x7E000C;
                    // any other number, including PARAM0, throws KeyNotFoundException.
                    cmd.Addr = paraAddressDic[addrRange.Min];
                }
                else
                {
                    cmd.Group = "5";
                    if (regArea == "X")
                    {
                        cmd.Type = "0";
                    }
                    else if (regArea == "Y")
                    {
                        cmd.Type = "1";
                    }
                    // X and Y share group 5 and differ only by Type 0 or 1; the parsed address is
                    // sent as is.
                    cmd.Addr = addrRange.Min;
                }
            }
            else if (regArea == "MODEL")
            {
                cmd.Group = "";
                cmd.Type = "1";
                cmd.Addr = 1;
            }
            else if (regArea == "ALARM")
            {
                cmd.Group = "";
                cmd.Type = "1";
                cmd.Addr = 4;
            }
            else if (regArea == "EMG")
            {
                cmd.Group = "";
                cmd.Type = "1";
                cmd.Addr = 8;
            }

            // SERVO and any unlisted area set no fields, so cmd keeps CNCCmd's defaults.
            var readValue = ReadValue(cmd);

            if (!string.IsNullOrEmpty(readValue))
            {
                if (regArea == "X" || regArea == "Y")
                {
                    var regName = $"{regArea}{addrRange.Min}";

                    // Any reply other than the exact text "false" reads as 1.
                    regInfos[regName] = new RegInfo(this, regName) { Value = readValue == "false" ? 0 : 1 };
                }
                else if (regArea == "PARAM")
                {
                    var regName = $"{regArea}{addrRange.Min}";

                    regInfos[regName] = new RegInfo(this, regName) { StringValue = readValue };
                }
                else if (regArea == "SERVO")
                {
                    // The name is rebuilt from the octal parse: if it gives 15,
                    // Convert.ToString(15, 8) writes back "17". The reply text is not stored.
                    var regName = regArea + Convert.ToString(regNameRange.RangeParse(AddressType.OCT).Min, 8);
                    regInfos.Add(regName, new RegInfo(this, regName));
                }
                else
                {
                    // MODEL, ALARM and EMG are keyed by the bare area name, with the raw reply as
                    // StringValue.
                    var regName = $"{regArea}";
                    regInfos[regName] = new RegInfo(this, regName) { StringValue = readValue };
                }
            }
            return regInfos;
        }

        /// <summary>
        /// Maps PARAM numbers 1 to 11 to the Addr sent in the command.
        /// </summary>
        static Dictionary<int, int> paraAddressDic = new Dictionary<int, int>()
        {
            { 1, 0x7E0002 },
            { 2, 0x7E0007 },
            { 3, 0x7E000C },
            { 4, 0x7E0011 },
            { 5, 0x7E0016 },
            { 6, 0x7E001B },
            { 7, 0x7E0020 },
            { 8, 0x7E0025 },
            { 9, 0x112000F },
            { 10, 0x1120010},
            { 11, 0x1120011},
        };

        /// <summary>
        /// Every write is reported as failed, and nothing is sent.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params) => false;


        string ReadValue(BaseCmd cmd)
        {
            // Locking the shared comm keeps each request together with its reply when several
            // threads read.
            lock (Comm)
            {
                var responseInfo = new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { (byte)'%', (byte)'%' } };
                var bytes = this.Comm.ReadBytes(cmd.Encoding(), responseInfo);
                if (bytes == null)
                {
                    return null;
                }
                else
                {
                    var _Key = bytes.ListToString();
                    // Drops the first two and last two characters and removes commas, so the
                    // 9-character reply "ab12,34%%" becomes "1234"; a reply shorter than 4
                    // characters makes Substring throw.
                    return _Key.Substring(2, _Key.Length - 4).Replace(",", "");
                }

            }
        }

        /// <summary>
        /// Reads do not use the base SendCmd path; they go through ReadValue.
        /// </summary>
        protected override BaseMessage SendCmd(BaseCmd cmd) => null;

        internal override Dictionary<string, RegInfo> GetRegistersByRangeName(string regNameRange)
        {
            var regInfos = new Dictionary<string, RegInfo>();
            if (string.IsNullOrEmpty(regNameRange))
                return regInfos;
            regNameRange = regNameRange.ToUpper();

            var regArea = GetRegArea(regNameRange);

            if (regArea.AreaName=="X"|| regArea.AreaName == "Y"|| regArea.AreaName == "PARAM")
            {
                // X, Y and PARAM use the base range expansion.
                return base.GetRegistersByRangeName(regNameRange);
            }
            else if(regArea.AreaName == "SERVO")
            {

                var addrRange = regNameRange.RangeParse(AddressType.OCT);

                // Max is inclusive: an octal range parsed as 8 to 10 gives SERVO10, SERVO11 and
                // SERVO12.
                for (int i = addrRange.Min; i < addrRange.Max+1; i++)
                {
                    var regName = regArea.AreaName + Convert.ToString(i, 8);
                    regInfos.Add(regName, new RegInfo(this, regName));
                }
            }
            else if(regArea.AreaName == "MODEL")
            {
                // MODEL, ALARM and EMG each give one register named by the area, whatever address
                // the name holds; any other area gives an empty result.
                regInfos.Add(regArea.AreaName, new RegInfo(this, regArea.AreaName));
            }
            else if (regArea.AreaName == "ALARM")
            {
                    regInfos.Add(regArea.AreaName, new RegInfo(this, regArea.AreaName));
            }
            else if (regArea.AreaName == "EMG")
            {
                regInfos.Add(regArea.AreaName, new RegInfo(this, regArea.AreaName));
            }
            return regInfos;
        }
    }
}
