/*
 * Talks to an instrument through IComm using the ASCII code type, framing each request as eight
 * bytes plus a checksum byte. OnBeforeScan must run first, because it fills ListenReg with the
 * control bits and result registers that OnScan and WriteReg look up by name. Each OnScan polls
 * the device status and stores one reply byte in the CurrrentState register. WriteReg turns Start,
 * Stop and Continue into an HZ8105Cmd, whose Encoding builds the frame that SendHZCmd sends; the
 * reply's status byte then decides success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static SCADA.Comm.ResponseInfo;
using SCADA.Comm;
using SCADA.Drive;

namespace SCADA.Instrument.HeZhong
{
    public class HZ8105 : BaseProtocol
    {
        /// <summary>
        /// Every instance ends up here, whichever constructor is used, so CodeType is always
        /// switched to ASCII.
        /// </summary>
        public HZ8105(IComm commWay, int address) : base(commWay, address)
        {
            CodeType = CodeType.ASCII;
        }

        /// <summary>
        /// int.Parse runs before the chained constructor, so text that is not a number throws
        /// FormatException, and a value outside int range throws OverflowException, before any base
        /// setup happens.
        /// </summary>
        public HZ8105(IComm commWay, string address) : this(commWay, int.Parse(address))
        {
        }

        /// <summary>
        /// Registers nine entries: four bit-type IO points that share one RemoteIO area, three of
        /// which WriteReg maps to commands, and five value registers that have no area or kind.
        /// </summary>
        public override bool OnBeforeScan(List<string> regNames)
        {

            // One area object is shared by all four IO registers below, so a change to it affects
            // each of them.
            RegArea RemoteIO = new RegArea()
            {
                AreaName = "RemoteIO",

                RegDataType = RegDataType.Bit

            };
            ListenReg.Add("Stop", new RegInfo()
            {
                Protocol = this,
                RegKind = RegKind.IO,
                RegName = "Stop",
                RegArea = RemoteIO,
                Comment = new RegAnnotation()
                {
                    Variable = "Stop",
                    GroupName = "IO控制",
                    Annotation = "停止测试"
                }
            });
            ListenReg.Add("Start", new RegInfo()
            {
                Protocol = this,
                RegKind = RegKind.IO,
                RegName = "Start",
                RegArea = RemoteIO,
                Comment = new RegAnnotation()
                {
                    Variable = "Start",
                    GroupName = "IO控制",
                    Annotation = "开始测试"
                }
            }); ;
            ListenReg.Add("Continue", new RegInfo()
            {
                Protocol = this,
                RegKind = RegKind.IO,
                RegName = "Continue",
                RegArea = RemoteIO,
                Comment = new RegAnnotation()
                {
                    Variable = "Continue",
                    GroupName = "IO控制",
                    Annotation = "恢复测试"
                }
            });
            ListenReg.Add("DataTransmitFinish", new RegInfo()
            {
                Protocol = this,
                RegKind = RegKind.IO,
                RegName = "DataTransmitFinish",
                RegArea = RemoteIO,
                Comment = new RegAnnotation()
                {
                    Variable = "DataTransmitFinish",
                    GroupName = "IO控制",
                    Annotation = "数据传输完成"
                }
            }); ;
            // The key is spelled CurrrentState, and OnScan indexes it with the same spelling, so
            // the two must change together.
            ListenReg.Add("CurrrentState", new RegInfo()
            {
                Protocol = this,

                RegName = "CurrrentState",

                Comment = new RegAnnotation()
                {
                    Variable = "CurrrentState",
                    GroupName = "状态",
                    Annotation = "当前状态"
                }
            });
            // These result registers are declared here, but OnScan writes only CurrrentState.
            ListenReg.Add("NGR", new RegInfo()
            {
                Protocol = this,

                RegName = "NGR",

                Comment = new RegAnnotation()
                {
                    Variable = "NGR",
                    GroupName = "检测值",
                    Annotation = "接地电阻"
                }
            });
            ListenReg.Add("IR1", new RegInfo()
            {
                Protocol = this,

                RegName = "IR1",

                Comment = new RegAnnotation()
                {
                    Variable = "IR1",
                    GroupName = "检测值",
                    Annotation = "绝缘电阻1"
                }
            });
            ListenReg.Add("IR2", new RegInfo()
            {
                Protocol = this,

                RegName = "IR2",

                Comment = new RegAnnotation()
                {
                    Variable = "IR2",
                    GroupName = "检测值",
                    Annotation = "绝缘电阻2"
                }
            });
            ListenReg.Add("HiPot", new RegInfo()
            {
                Protocol = this,

                RegName = "HiPot",

                Comment = new RegAnnotation()
                {
                    Variable = "HiPot",
                    GroupName = "检测值",
                    Annotation = "耐压值"
                }
            });
            ListenReg.Add("Leakage", new RegInfo()
            {
                Protocol = this,

                RegName = "Leakage",

                Comment = new RegAnnotation()
                {
                    Variable = "Leakage",
                    GroupName = "检测值",
                    Annotation = "泄漏"
                }
            });
          
            return true;
        }

        protected override bool OnScan()
        {
            //查询状态
            byte high=(byte)(DeviceAddress >> 8);//获取高8位
            // The 16-bit address is split high byte first. For example, address 300 gives high
            // 0x01 and low 0x2C. The byte casts drop any bits above 16.
            byte low = (byte)(DeviceAddress & 0xFF);//获取低八位

            // The status query has the same layout as HZ8105Cmd.Encoding, with 0x14 in the command
            // slot. The checksum appended next makes it 9 bytes.
            List<byte> cmd = new List<Byte>(){ 0x49, 0x31, high , low ,0x08,0x00 , 0x14, 0x44 };

            byte sumCheck = ScadaExtersion.CheckSum(cmd);
            cmd.Add(sumCheck);
            // The reply is read as a 5-byte header whose fifth byte holds a length. The lambda
            // asks for data[4] + 1 - 5 further bytes, so data[4] = 12 reads 8 more, 13 bytes in
            // all.
            List<ResponseInfo> list = new List<ResponseInfo>()
            {
                new ResponseInfo(ResponseType.LengthAndUnknownLength)
                {
                    //地址	功能码	状态	  
                    Length = 5,
                    ComputeLengthFromData = (data) =>
                    {
                        return data[4]+1-5;
                    }
                }

            };

            List<byte> ret = Comm.ReadBytes(cmd, list);
            if (ret != null)
            {
                // The checksum is recomputed from index 0 with ret.Count - 2 as the bound, then
                // compared with the last byte. A mismatch is logged and the scan returns false.
                byte check = ScadaExtersion.CheckSum(ret, 0, ret.Count - 2);
                if (check == ret.Last())
                {
                    // ret[8] throws ArgumentOutOfRangeException if the reply has fewer than 9
                    // bytes.
                    byte CurrentState = ret[8];
                    ListenReg["CurrrentState"].Value = CurrentState;
                    ListenReg["CurrrentState"].LastUpdateTime = DateTime.Now;

                    return true;
                }
                else
                {
                    Log.Error("和校验错误");
                }
            }
            // Reached when ReadBytes returns null or when the checksum does not match.
            return false;
        }

        /// <summary>
        /// Always returns null, so no range of registers is read here; CurrrentState is filled by
        /// OnScan instead.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return null;
        }

        /// <summary>
        /// Start maps to code 0x01, Stop to 0x00 and Continue to 0x0F. Any other name, including
        /// DataTransmitFinish, leaves cmd null and returns false without sending. The bool result
        /// converts to ExecuteResult&lt;bool&gt;.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {

            HZ8105Cmd cmd = null;

            if (regName == "Start")
            {
                cmd = CreateCmd(0x01);
            }
            else if (regName == "Stop")
            {
                cmd = CreateCmd(0x00);
            }
            else if (regName == "Continue")
            {
                cmd = CreateCmd(0xF);
            }
            if (cmd != null && SendHZCmd(cmd))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies this protocol's DeviceAddress into the command so that Encoding can place it in
        /// the frame.
        /// </summary>
        private HZ8105Cmd CreateCmd(byte cmdCode)
        {
            return new HZ8105Cmd()
            {

                DeviceAddress = this.DeviceAddress,
                CmdCode = cmdCode
            };
        }

        /// <summary>
        /// Returns null; WriteReg does not use it and sends through SendHZCmd directly.
        /// </summary>
        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            return null;
        }

        /// <summary>
        /// Reads the reply with the same framing as OnScan and judges success by byte 7 alone: 0x01
        /// succeeds, 0x00 logs a frame error, 0x02 logs that the instrument refused, and any other
        /// value returns false without a log.
        /// </summary>
        bool SendHZCmd(BaseCmd cmd)
        {
            List<byte> ret = Comm.ReadBytes(cmd.Encoding(), new List<ResponseInfo>()
            {
                new ResponseInfo(ResponseType.LengthAndUnknownLength)
                {
                    //地址	功能码	状态	  
                    Length = 5,
                    ComputeLengthFromData = (data) =>
                    {
                        return data[4] + 1 - 5;
                    }
                }
            });
            if (ret != null)
            {
                if (ret[7] == 0x01)
                {
                    return true;
                }
                else if (ret[7] == 0x00)
                {
                    Log.Error("接收帧错误");
                    return false;
                }
                else if (ret[7] == 0x02)
                {
                    Log.Error("仪器拒绝执行");
                    return false;
                }
                return false;
            }
            else
            {
                // A null reply from ReadBytes is logged at Info level, not Error.
                Log.Info($"请求响应错误");
                return false;
            }

        }
    }

    /// <summary>
    /// One command frame for the instrument. CmdCode fills the seventh byte, the slot where the
    /// status query in OnScan uses 0x14.
    /// </summary>
    public class HZ8105Cmd : BaseCmd
    {
        // '远程连续指令功能码0fH,用于停止后保持测试中的数值。
        public byte CmdCode { get; set; }
        public override List<byte> Encoding()
        {
            // Uses the same high-byte-first address split as OnScan, so both frames address the
            // device the same way.
            byte high = (byte)(DeviceAddress >> 8);//获取高8位
            byte low = (byte)(DeviceAddress & 0xFF);//获取低八位

            List<byte> cmd = new List<Byte>() { 0x49, 0x31, high, low,
                0x08, 0x00, CmdCode, 0x44 };
            // Computed by the CheckSum extension from the 8-byte list, then appended as the ninth
            // byte.
            byte check = cmd.CheckSum();
            cmd.Add(check);
            return cmd;
        }

    }

}
