/*
 * Drives a test instrument over a framed byte protocol. Each command is three fixed leading bytes,
 * the device address byte, a command code and optional parameters, closed by a checksum byte and
 * CR LF. OnScan polls the instrument state with code 0x12 and mirrors it into the CurrrentState,
 * Testing and DataTransmitFinish registers. When CurrrentState changes from a previous value of 1,
 * OnRegReadValueChanged requests results with code 0x3, splits the reply into 16-byte records and
 * writes each record into the register group its function byte selects. WriteReg sends start and
 * stop commands through AC1540Cmd and SendAC1540Cmd, and all readings are shared through the
 * ListenReg entries filled by the constructor.
 */
using log4net;
using SCADA.Comm;
using SCADA.DataDictionary;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SCADA.Instrument.HaoCe
{
    /// <summary>
    /// 浩测AC1540可编程综合测试仪驱动
    /// </summary>
    [DisplayName("浩测AC1540"), Description("此协议 支浩测AC1540")]
    [Attr.DefaultCommWay(typeof(SerialComm), BaudRate = 115200)]
    public class AC1540 : BaseProtocol
    {
        /// <summary>
        /// Sets the ASCII code type and fills ListenReg. Each key equals its RegName, which is the
        /// string that OnScan, OnRegReadValueChanged and WriteReg use for lookups.
        /// </summary>
        public AC1540(IComm commWay, int address) : base(commWay, address)
        {
            CodeType = CodeType.ASCII;


            // CurrrentState and every *Result register share this one value table with keys 0 to
            // 4. A state or result byte of 2 therefore shows as 合格, and a byte outside 0..4 has no
            // entry.
            List<DictionaryItem> DictionaryItems = new List<DictionaryItem>()
            {
                new DictionaryItem() { DictionaryName = "AC1540状态", DictionaryType = DictionaryType.ValueTable, Key = 0, Value = "待机" },
                new DictionaryItem() { DictionaryName = "AC1540状态", DictionaryType = DictionaryType.ValueTable, Key = 1, Value = "测试中" },
                new DictionaryItem() { DictionaryName = "AC1540状态", DictionaryType = DictionaryType.ValueTable, Key = 2, Value = "合格" },
                new DictionaryItem() { DictionaryName = "AC1540状态", DictionaryType = DictionaryType.ValueTable, Key = 3, Value = "不合格" },
                new DictionaryItem() { DictionaryName = "AC1540状态", DictionaryType = DictionaryType.ValueTable, Key = 4, Value = "故障" },
            };


            // The five IO registers below share this bit area. WriteReg pulses Start and Stop,
            // while the scan and the result read set Testing and DataTransmitFinish.
            RegArea remoteIOArea = new RegArea() { AreaName = "RemoteIO", RegDataType = RegDataType.Bit };

            ListenReg.Add("Stop", new RegInfo() { Protocol = this, RegKind = RegKind.IO, RegName = "Stop", RegArea = remoteIOArea, Comment = new RegAnnotation() { RegName = "Stop", Variable = "Stop", GroupName = "IO控制", Annotation = "停止测试" } });
            ListenReg.Add("Start", new RegInfo() { Protocol = this, RegKind = RegKind.IO, RegName = "Start", RegArea = remoteIOArea, Comment = new RegAnnotation() { RegName = "Start", Variable = "Start", GroupName = "IO控制", Annotation = "启动测试" } });
            ListenReg.Add("Continue", new RegInfo() { Protocol = this, RegKind = RegKind.IO, RegName = "Continue", RegArea = remoteIOArea, Comment = new RegAnnotation() { RegName = "Continue", Variable = "Continue", GroupName = "IO控制", Annotation = "恢复测试" } });
            ListenReg.Add("Testing", new RegInfo() { Protocol = this, RegKind = RegKind.IO, RegName = "Testing", RegArea = remoteIOArea, Comment = new RegAnnotation() { RegName = "Testing", Variable = "Testing", GroupName = "IO控制", Annotation = "测试中" } });
            ListenReg.Add("DataTransmitFinish", new RegInfo() { Protocol = this, RegKind = RegKind.IO, RegName = "DataTransmitFinish", RegArea = remoteIOArea, Comment = new RegAnnotation() { RegName = "DataTransmitFinish", Variable = "DataTransmitFinish", GroupName = "IO控制", Annotation = "传输完成" } });


            // Holds the raw state byte written by OnScan. Its changes trigger the result fetch in
            // OnRegReadValueChanged.
            ListenReg.Add("CurrrentState", new RegInfo() { Protocol = this, RegName = "CurrrentState", Comment = new RegAnnotation() { Variable = "CurrrentState", GroupName = "IO控制", Annotation = "0:待机,1:测试中,2:合格,3:不合格", DataDictionary = DictionaryItems } });
            //接地
            ListenReg.Add("NGR", new RegInfo() { Protocol = this, RegName = "NGR", Comment = new RegAnnotation() { RegName = "NGR", Variable = "NGR", GroupName = "接地测试", Annotation = "接地电阻(mΩ)", ViewType = RegViewType.Double } });
            ListenReg.Add("EC", new RegInfo() { Protocol = this, RegName = "EC", Comment = new RegAnnotation() { RegName = "EC", Variable = "EC", GroupName = "接地测试", Annotation = "接地电流(A)", ViewType = RegViewType.Double } });
            ListenReg.Add("NGRResult", new RegInfo() { Protocol = this, RegName = "NGRResult", Comment = new RegAnnotation() { RegName = "NGRResult", Variable = "NGRResult", GroupName = "接地测试", Annotation = "接地检测结果", DataDictionary = DictionaryItems } });

            //绝缘 
            ListenReg.Add("IR", new RegInfo() { Protocol = this, RegName = "IR", Comment = new RegAnnotation() { RegName = "IR", Variable = "IR", GroupName = "绝缘测试", Annotation = "绝缘电阻(MΩ)", ViewType = RegViewType.Double } });
            // IV, ACWVol, DCWVol, DLC and SLC have no ViewType and receive whole numbers through
            // Value. The scaled readings are written through Double.
            ListenReg.Add("IV", new RegInfo() { Protocol = this, RegName = "IV", Comment = new RegAnnotation() { RegName = "IV", Variable = "IV", GroupName = "绝缘测试", Annotation = "绝缘电压(V)" } });
            ListenReg.Add("IRResult", new RegInfo() { Protocol = this, RegName = "IRResult", Comment = new RegAnnotation() { RegName = "IRResult", Variable = "IRResult", GroupName = "绝缘测试", Annotation = "绝缘结果", DataDictionary = DictionaryItems } });

            //交流耐压 
            ListenReg.Add("ACWVol", new RegInfo() { Protocol = this, RegName = "ACWVol", Comment = new RegAnnotation() { RegName = "ACWVol", Variable = "ACWVol", GroupName = "交流耐压测试", Annotation = "交流耐压电压(V)" } });
            ListenReg.Add("ACWAmps", new RegInfo() { Protocol = this, RegName = "ACWAmps", Comment = new RegAnnotation() { RegName = "ACWAmps", Variable = "ACWAmps", GroupName = "交流耐压测试", Annotation = "交流耐压电流(mA)", ViewType = RegViewType.Double } });
            ListenReg.Add("ACWArc", new RegInfo() { Protocol = this, RegName = "ACWArc", Comment = new RegAnnotation() { RegName = "ACWArc", Variable = "ACWArc", GroupName = "交流耐压测试", Annotation = "交流耐压电弧", ViewType = RegViewType.Double } });
            ListenReg.Add("ACWResult", new RegInfo() { Protocol = this, RegName = "ACWResult", Comment = new RegAnnotation() { RegName = "ACWResult", Variable = "ACWResult", GroupName = "交流耐压测试", Annotation = "交流耐压结果", DataDictionary = DictionaryItems } });

            //直流耐压 
            ListenReg.Add("DCWVol", new RegInfo() { Protocol = this, RegName = "DCWVol", Comment = new RegAnnotation() { RegName = "DCWVol", Variable = "DCWVol", GroupName = "直流耐压测试", Annotation = "直流耐压电压(V)" } });
            ListenReg.Add("DCWAmps", new RegInfo() { Protocol = this, RegName = "DCWAmps", Comment = new RegAnnotation() { RegName = "DCWAmps", Variable = "DCWAmps", GroupName = "直流耐压测试", Annotation = "直流耐压电流(mA)", ViewType = RegViewType.Double } });
            ListenReg.Add("DCWArc", new RegInfo() { Protocol = this, RegName = "DCWArc", Comment = new RegAnnotation() { RegName = "DCWArc", Variable = "DCWArc", GroupName = "直流耐压测试", Annotation = "直流耐压电弧", ViewType = RegViewType.Double } });
            ListenReg.Add("DCWResult", new RegInfo() { Protocol = this, RegName = "DCWResult", Comment = new RegAnnotation() { RegName = "DCWResult", Variable = "DCWResult", GroupName = "直流耐压测试", Annotation = "直流耐压结果", DataDictionary = DictionaryItems } });

            //低启  
            ListenReg.Add("LVVol", new RegInfo() { Protocol = this, RegName = "LVVol", Comment = new RegAnnotation() { RegName = "LVVol", Variable = "LVVol", GroupName = "低启测试", Annotation = "低启电压(V)", ViewType = RegViewType.Double } });
            // The low-start registers and the power registers are filled from the same record
            // layout. Only the function code differs: 5 or 6.
            ListenReg.Add("LVAmps", new RegInfo() { Protocol = this, RegName = "LVAmps", Comment = new RegAnnotation() { RegName = "LVAmps", Variable = "LVAmps", GroupName = "低启测试", Annotation = "低启电流(A)", ViewType = RegViewType.Double } });
            ListenReg.Add("LVPower", new RegInfo() { Protocol = this, RegName = "LVPower", Comment = new RegAnnotation() { RegName = "LVPower", Variable = "LVPower", GroupName = "低启测试", Annotation = "低启功率(W)", ViewType = RegViewType.Double } });
            ListenReg.Add("LVPF", new RegInfo() { Protocol = this, RegName = "LVPF", Comment = new RegAnnotation() { RegName = "LVPF", Variable = "LVPF", GroupName = "低启测试", Annotation = "低启功率因素", ViewType = RegViewType.Double } });
            ListenReg.Add("LVResult", new RegInfo() { Protocol = this, RegName = "LVResult", Comment = new RegAnnotation() { RegName = "LVResult", Variable = "LVResult", GroupName = "低启测试", Annotation = "低启检测结果", DataDictionary = DictionaryItems } });

            //功率 
            ListenReg.Add("PVol", new RegInfo() { Protocol = this, RegName = "PVol", Comment = new RegAnnotation() { RegName = "PVol", Variable = "PVol", GroupName = "功率测试", Annotation = "电压(V)", ViewType = RegViewType.Double } });
            ListenReg.Add("PAmps", new RegInfo() { Protocol = this, RegName = "PAmps", Comment = new RegAnnotation() { RegName = "PAmps", Variable = "PAmps", GroupName = "功率测试", Annotation = "电流(A)", ViewType = RegViewType.Double } });
            ListenReg.Add("Power", new RegInfo() { Protocol = this, RegName = "Power", Comment = new RegAnnotation() { RegName = "Power", Variable = "Power", GroupName = "功率测试", Annotation = "功率(W)", ViewType = RegViewType.Double } });
            ListenReg.Add("PF", new RegInfo() { Protocol = this, RegName = "PF", Comment = new RegAnnotation() { RegName = "PF", Variable = "PF", GroupName = "功率测试", Annotation = "功率因素", ViewType = RegViewType.Double } });
            ListenReg.Add("PowerResult", new RegInfo() { Protocol = this, RegName = "PowerResult", Comment = new RegAnnotation() { RegName = "PowerResult", Variable = "PowerResult", GroupName = "功率测试", Annotation = "功率测试结果", DataDictionary = DictionaryItems } });

            //动泄 
            ListenReg.Add("DLV", new RegInfo() { Protocol = this, RegName = "DLV", Comment = new RegAnnotation() { RegName = "DLV", Variable = "DLV", GroupName = "动泄测试", Annotation = "动泄电压(V)", ViewType = RegViewType.Double } });
            // Dynamic and static leakage share one record layout and differ only in function code
            // 7 or 8.
            ListenReg.Add("DLC", new RegInfo() { Protocol = this, RegName = "DLC", Comment = new RegAnnotation() { RegName = "DLC", Variable = "DLC", GroupName = "动泄测试", Annotation = "动泄电流(mA)" } });
            ListenReg.Add("LeakAmps", new RegInfo() { Protocol = this, RegName = "LeakAmps", Comment = new RegAnnotation() { RegName = "LeakAmps", Variable = "LeakAmps", GroupName = "动泄测试", Annotation = "动泄泄漏电流(uA)", ViewType = RegViewType.Double } });
            ListenReg.Add("DLResult", new RegInfo() { Protocol = this, RegName = "DLResult", Comment = new RegAnnotation() { RegName = "DLResult", Variable = "DLResult", GroupName = "动泄测试", Annotation = "动泄测试结果", DataDictionary = DictionaryItems } });

            //静泄 
            ListenReg.Add("SLV", new RegInfo() { Protocol = this, RegName = "SLV", Comment = new RegAnnotation() { RegName = "SLV", Variable = "SLV", GroupName = "静泄测试", Annotation = "静泄电压(V)", ViewType = RegViewType.Double } });
            ListenReg.Add("SLC", new RegInfo() { Protocol = this, RegName = "SLC", Comment = new RegAnnotation() { RegName = "SLC", Variable = "SLC", GroupName = "静泄测试", Annotation = "静泄电流(A)" } });
            ListenReg.Add("SLLeakAmps", new RegInfo() { Protocol = this, RegName = "SLLeakAmps", Comment = new RegAnnotation() { RegName = "SLLeakAmps", Variable = "SLLeakAmps", GroupName = "静泄测试", Annotation = "静泄泄漏电流(uA)", ViewType = RegViewType.Double } });
            ListenReg.Add("SLResult", new RegInfo() { Protocol = this, RegName = "SLResult", Comment = new RegAnnotation() { RegName = "SLResult", Variable = "SLResult", GroupName = "静泄测试", Annotation = "静泄测试结果", DataDictionary = DictionaryItems } });

        }
        /// <summary>
        /// int.Parse throws FormatException on a non-numeric address. Otherwise this constructor
        /// behaves like the int constructor.
        /// </summary>
        public AC1540(IComm commWay, string address) : this(commWay, int.Parse(address))
        {

        }

        /// <summary>
        /// Returns true only when a reply arrives, passes the checksum and echoes code 0x12. A
        /// checksum failure and a device error are logged; a missing reply or any other code in
        /// byte 4 returns false silently.
        /// </summary>
        protected override bool OnScan()
        {
            // Only the low byte of the address goes on the wire, so an address of 257 is sent as
            // 1.
            byte address = (byte)(DeviceAddress & 0xFF);
            byte CmdCode = 0x12;

            // The checksum is computed over these five bytes, then the checksum and CR LF are
            // appended. The request is always 8 bytes long.
            List<byte> Cmd = new List<byte>() { 0x5A, 0xA5, 0x08, address, CmdCode };
            byte HeCheck = Cmd.CheckSum();
            Cmd.Add(HeCheck);
            Cmd.AddRange(new byte[] { 0x0d, 0x0a });

            // ReadBytes is told the reply ends at CR LF. A null result means no usable reply, and
            // the scan returns false.
            List<byte> resultData = Comm.ReadBytes(Cmd
                                  , new List<ResponseInfo> { new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0d, 0x0a } } });
            // The reply mirrors the request layout. Its checksum byte sits just before CR LF at
            // index Count-3 and is compared with CheckSum(0, Count - 3) over the bytes ahead of
            // it.
            if (resultData != null)
            {
                //叠加和校验
                if (resultData.CheckSum(0, resultData.Count - 3) == resultData[resultData.Count - 3])
                {
                    // On success byte 4 echoes the command code and byte 5 carries the instrument
                    // state.
                    if (resultData[4] == CmdCode)
                    {
                        byte CurrrentState = resultData[5];
                        // The raw byte is stored, so display goes through the 0..4 value table.
                        ListenReg["CurrrentState"].Value = CurrrentState;
                        ListenReg["CurrrentState"].LastUpdateTime = DateTime.Now;
                        // State 1 means a test is running. Testing goes to 1 and
                        // DataTransmitFinish is cleared, so the flag from the previous result read
                        // stays down until this test's results arrive.
                        if (CurrrentState == 1)
                        {
                            ListenReg["Testing"].Value = 1;
                            ListenReg["Testing"].LastUpdateTime = DateTime.Now;

                            ListenReg["DataTransmitFinish"].Value = 0;
                            ListenReg["DataTransmitFinish"].LastUpdateTime = DateTime.Now;
                        }
                        else
                        {
                            // Any other state, including the result states, clears Testing.
                            // DataTransmitFinish is left as the result read set it.
                            ListenReg["Testing"].Value = 0;
                            ListenReg["Testing"].LastUpdateTime = DateTime.Now;
                        }
                        return true;
                    }
                    else if (resultData[4] == 0xff)
                    {
                        // 0xff in byte 4 marks a device-side error, with the error code in byte 5.
                        Log.Error($"命令执行错误,错误码:{resultData[5]}");
                        return false;
                    }
                }
                else
                {
                    Log.Error("和校验错误");
                    return false;
                }

                // A reply with a valid checksum but neither the echoed code nor 0xff in byte 4
                // also counts as a failed scan.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Base handling runs first. Only a CurrrentState change whose previous value was 1, for
        /// example 1 to 2 when a test finishes, triggers the result request, so results are
        /// requested once per transition out of the running state.
        /// </summary>
        protected override void OnRegReadValueChanged(object sender, RegReadValueChangedEventArgs e)
        {
            base.OnRegReadValueChanged(sender, e);
            // sender is the register whose value changed, cast directly to RegInfo.
            var reg = (RegInfo)sender;
            if (reg.RegName == "CurrrentState")
            {
                if (reg.OldValue == 1)
                {
                    var addr = DeviceAddress;
                    byte address = (byte)(DeviceAddress & 0xFF);
                    // Code 0x3 requests the stored test results. The frame is built the same way
                    // as the scan request.
                    byte CmdCode = 0x3;

                    List<byte> Cmd = new List<byte>() { 0x5A, 0xA5, 0x08, address, CmdCode };
                    byte HeCheck = Cmd.CheckSum();
                    Cmd.Add(HeCheck);
                    Cmd.AddRange(new byte[] { 0x0d, 0x0a });

                    // Unlike the other replies, this one is read by length rather than by end
                    // marker. Length is 3, and the lambda returns byte 2 minus 3, treating byte 2
                    // as a length that includes those three leading bytes; a byte-2 value of 136
                    // yields 133.
                    List<byte> Recive = Comm.ReadBytes(Cmd, new List<ResponseInfo>() {new ResponseInfo(ResponseType.LengthAndUnknownLength ) 
                    {Length = 3, ComputeLengthFromData = (byte[] data) =>
                    {
                        return data[2] - 3;
                    } } });
                    if (Recive == null)
                    {
                        Log.Error("在获取测试结果时无响应");
                        return;
                    }
                    // As in OnScan, 0xff in byte 4 means the instrument refused, with the code in
                    // byte 5. No register is updated and DataTransmitFinish is not set.
                    if (Recive[4] == 0xff)
                    {
                        Log.Error($"在获取测试结果时返回错误,错误码:{Recive[5]}");
                        return;
                    }
                    // A single timestamp is used so every result register written in the loop
                    // shares the same LastUpdateTime.
                    DateTime saveTime = DateTime.Now;
                    // Eight fixed 16-byte records start at byte 6. Record i spans bytes 6+16*i to
                    // 21+16*i, so record 2 covers bytes 38 to 53. Byte 1 of a record selects the
                    // test type, multi-byte fields are big-endian, and a function byte that
                    // matches no branch, such as 0, leaves its record ignored.
                    for (int i = 0; i < 8; i++)
                    {
                        byte[] gettemp = Recive.Skip(6 + (16 * i)).Take(16).ToArray();

                        byte func = gettemp[1];
                        byte state = gettemp[0];
                        if (func == 0x1 || func == 0x09)
                        {
                            // Ground record: bytes 2-3 hold current in thousandths, bytes 4-5
                            // resistance in tenths and byte 6 the result. For example, 0x01,0xF4
                            // in bytes 2-3 gives 500/1000 = 0.5 A, and function codes 1 and 9 both
                            // land here.
                            double EC = ((gettemp[2] << 8) + gettemp[3]) / 1000d;
                            double NGR = ((gettemp[4] << 8) + gettemp[5]) / 10d;
                            byte NGRResult = gettemp[6];

                            if (func == 0x1 || func == 0x09)
                            {
                                ListenReg["EC"].Double = EC;
                                ListenReg["EC"].LastUpdateTime = saveTime;
                                ListenReg["NGR"].Double = NGR;
                                ListenReg["NGR"].LastUpdateTime = saveTime;

                                ListenReg["NGRResult"].Value = NGRResult;
                                ListenReg["NGRResult"].LastUpdateTime = saveTime;
                            }
                        }
                        else if (func == 2)
                        {
                            // Insulation record: bytes 4-7 hold resistance in hundredths, so 00 01
                            // 86 A0 = 100000 gives 1000.00 MΩ. Bytes 2-3 hold the voltage as a
                            // whole number and byte 8 the result.
                            double IR = ((gettemp[4] << 24) + (gettemp[5] << 16) + (gettemp[6] << 8) + gettemp[7]) / 100d;

                            int IV = (gettemp[2] << 8) + gettemp[3];
                            byte IRResult = gettemp[8];

                            ListenReg["IR"].Double = IR;
                            ListenReg["IR"].LastUpdateTime = saveTime;
                            ListenReg["IV"].Value = IV;
                            ListenReg["IV"].LastUpdateTime = saveTime;
                            ListenReg["IRResult"].Value = IRResult;
                            ListenReg["IRResult"].LastUpdateTime = saveTime;
                        }
                        else if (func == 3 || func == 4)
                        {
                            // AC and DC withstand share one layout: voltage in bytes 2-3, current
                            // in bytes 4-7 as thousandths, arc in bytes 8-9 as hundredths and
                            // result in byte 10. For example, 00 00 13 88 = 5000 gives 5.000 mA.
                            // Function 3 fills the ACW registers and function 4 the DCW registers.
                            int ACWVol = (gettemp[2] << 8) + gettemp[3];
                            double ACWAmps = ((gettemp[4] << 24) + (gettemp[5] << 16) + (gettemp[6] << 8) + gettemp[7]) / 1000d;
                            double ACWArc = ((gettemp[8] << 8) + gettemp[9]) / 100d;

                            byte ACWResult = gettemp[10];

                            if (func == 3)
                            {
                                ListenReg["ACWVol"].Value = ACWVol;
                                ListenReg["ACWVol"].LastUpdateTime = saveTime;
                                ListenReg["ACWAmps"].Double = ACWAmps;
                                ListenReg["ACWAmps"].LastUpdateTime = saveTime;
                                ListenReg["ACWArc"].Double = ACWArc;
                                ListenReg["ACWArc"].LastUpdateTime = saveTime;
                                ListenReg["ACWResult"].Value = ACWResult;
                                ListenReg["ACWResult"].LastUpdateTime = saveTime;
                            }
                            else if (func == 4)
                            {
                                ListenReg["DCWVol"].Value = ACWVol;
                                ListenReg["DCWVol"].LastUpdateTime = saveTime;
                                ListenReg["DCWAmps"].Double = ACWAmps;
                                ListenReg["DCWAmps"].LastUpdateTime = saveTime;
                                ListenReg["DCWArc"].Double = ACWArc;
                                ListenReg["DCWArc"].LastUpdateTime = saveTime;
                                ListenReg["DCWResult"].Value = ACWResult;
                                ListenReg["DCWResult"].LastUpdateTime = saveTime;
                            }
                        }
                        else if (func == 5 || func == 6)
                        {
                            // Low-start and power share one layout: voltage in bytes 2-3 as
                            // tenths, current in bytes 4-5 as thousandths, power in bytes 6-7 as
                            // tenths, the result in byte 8 and the power factor after it in bytes
                            // 9-10 as hundredths. For example, 0x00,0x5F in bytes 9-10 gives 0.95.
                            double LVVol = ((gettemp[2] << 8) + gettemp[3]) / 10d;
                            double LVAmps = ((gettemp[4] << 8) + gettemp[5]) / 1000d;
                            double LVPower = ((gettemp[6] << 8) + gettemp[7]) / 10d;
                            byte LVPowerResult = gettemp[8];
                            double LVPF = ((gettemp[9] << 8) + gettemp[10]) / 100d;

                            // Function 5 writes the LV registers and function 6 the P registers,
                            // using the same parsed values.
                            if (func == 5)
                            {
                                ListenReg["LVVol"].Double = LVVol;
                                ListenReg["LVVol"].LastUpdateTime = saveTime;
                                ListenReg["LVAmps"].Double = LVAmps;
                                ListenReg["LVAmps"].LastUpdateTime = saveTime;
                                ListenReg["LVPower"].Double = LVPower;
                                ListenReg["LVPower"].LastUpdateTime = saveTime;
                                ListenReg["LVPF"].Double = LVPF;
                                ListenReg["LVPF"].LastUpdateTime = saveTime;

                                ListenReg["LVResult"].Value = LVPowerResult;
                                ListenReg["LVResult"].LastUpdateTime = saveTime;
                            }
                            else if (func == 6)
                            {
                                ListenReg["PVol"].Double = LVVol;
                                ListenReg["PVol"].LastUpdateTime = saveTime;
                                ListenReg["PAmps"].Double = LVAmps;
                                ListenReg["PAmps"].LastUpdateTime = saveTime;
                                ListenReg["Power"].Double = LVPower;
                                ListenReg["Power"].LastUpdateTime = saveTime;
                                ListenReg["PF"].Double = LVPF;
                                ListenReg["PF"].LastUpdateTime = saveTime;

                                ListenReg["PowerResult"].Value = LVPowerResult;
                                ListenReg["PowerResult"].LastUpdateTime = saveTime;
                            }
                        }
                        else if (func == 7 || func == 8)
                        {
                            // Dynamic and static leakage share one layout: voltage in bytes 2-3 as
                            // tenths, current in bytes 4-5 as a whole number, leakage in bytes 6-8
                            // as a 24-bit value in tenths and the result in byte 9. For example,
                            // 00 01 F4 = 500 gives 50.0 uA.
                            double DLV = ((gettemp[2] << 8) + gettemp[3]) / 10d;
                            int DLC = (gettemp[4] << 8) + gettemp[5];
                            double LeakAmps = ((gettemp[6] << 16) + (gettemp[7] << 8) + gettemp[8]) / 10d;
                            byte DLResult = gettemp[9];

                            // Function 7 fills the DL registers and function 8 the SL registers.
                            if (func == 7)
                            {
                                ListenReg["DLV"].Double = DLV;
                                ListenReg["DLV"].LastUpdateTime = saveTime;
                                ListenReg["DLC"].Value = DLC;
                                ListenReg["DLC"].LastUpdateTime = saveTime;
                                ListenReg["LeakAmps"].Double = LeakAmps;
                                ListenReg["LeakAmps"].LastUpdateTime = saveTime;

                                ListenReg["DLResult"].Value = DLResult;
                                ListenReg["DLResult"].LastUpdateTime = saveTime;
                            }
                            else if (func == 8)
                            {
                                ListenReg["SLV"].Double = DLV;
                                ListenReg["SLV"].LastUpdateTime = saveTime;
                                ListenReg["SLC"].Value = DLC;
                                ListenReg["SLC"].LastUpdateTime = saveTime;
                                ListenReg["SLLeakAmps"].Double = LeakAmps;
                                ListenReg["SLLeakAmps"].LastUpdateTime = saveTime;

                                ListenReg["SLResult"].Value = DLResult;
                                ListenReg["SLResult"].LastUpdateTime = saveTime;
                            }
                        }
                    }
                    // This flag is set only after all eight records are processed, and OnScan
                    // clears it when the next test reports state 1. A value of 1 therefore means
                    // the registers hold the last finished test's results.
                    ListenReg["DataTransmitFinish"].Value = 1;
                    ListenReg["DataTransmitFinish"].LastUpdateTime = DateTime.Now;
                }
            }
        }

        private void ReadDetectionResult()
        {

        }
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return null;
        }

        /// <summary>
        /// Only Start and Stop act, mapped to command codes 0x01 and 0x00. Any other name, or a
        /// command the instrument rejects, returns false.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            AC1540Cmd cmd = null;
            if (regName == "Start")
            {
                cmd = CreateCmd(0x01);
            }
            else if (regName == "Stop")
            {
                cmd = CreateCmd(0x00);
            }
            if (cmd != null)
            {
                if (SendAC1540Cmd(cmd))
                {
                    // After a successful send the register is pulsed: Value becomes 1 and returns
                    // to 0 one second later on a pool task. WriteReg returns true at once without
                    // waiting for the pulse.
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        ListenReg[regName].Value = 1;
                        await System.Threading.Tasks.Task.Delay(1000);
                        ListenReg[regName].Value = 0;
                    });
                    return true;
                }
            }
            return false;
        }

        AC1540Cmd CreateCmd(byte cmdCode)
        {
            // Builds a command without parameters, so Encoding produces the bare 8-byte frame.
            return new AC1540Cmd() { DeviceAddress = DeviceAddress, CmdCode = cmdCode };
        }

        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            return null;
        }

        /// <summary>
        /// Encodes the command, waits for a CR-LF-terminated reply and counts any reply whose byte
        /// 4 is not 0xff as success.
        /// </summary>
        private bool SendAC1540Cmd(BaseCmd cmd)
        {

            List<byte> result = Comm.ReadBytes(cmd.Encoding()
                                            , new List<ResponseInfo> { new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { 0x0d, 0x0a } } });
            if (result != null)
            {
                if (result[4] != 0xff)
                {
                    return true;
                }
                else
                {
                    // Error codes 1, 2, 3 and 5 in byte 5 each get a specific log message. Any
                    // other code returns false without a log entry.
                    if (result[5] == 0x01)
                    {
                        Log.Error("字节数错误");
                    }
                    else if (result[5] == 0x02)
                    {
                        Log.Error("地址错误");
                    }
                    else if (result[5] == 0x03)
                    {
                        Log.Error("校验和错误");
                    }
                    else if (result[5] == 0x05)
                    {
                        Log.Error("命令无法执行");
                    }
                    return false;
                }


            }
            else
            {
                // A missing reply is logged at info level and also returns false.
                Log.Info("请求响应错误");
            }
            return false;
        }


    }

    /// <summary>
    /// AC1540命令
    /// </summary>
    public class AC1540Cmd : BaseCmd
    {
        /// <summary>
        /// 命令码
        /// </summary>
        public byte CmdCode { get; set; }
        /// <summary>
        /// 参数data[0…]
        /// </summary>
        public List<byte> CmdPara { get; set; }



        /// <summary>
        /// The checksum covers the fixed bytes, the low address byte, the command code and any
        /// CmdPara bytes, and CR LF follows it. Null or empty CmdPara gives the same 8-byte frame
        /// OnScan builds by hand, and two parameter bytes give a 10-byte frame.
        /// </summary>
        public override List<byte> Encoding()
        {
            byte address = (byte)(DeviceAddress & 0xFF);

            List<byte> Cmd = new List<byte>() { 0x5A, 0xA5, 0x08, address, CmdCode };
            if (CmdPara?.Count > 0)
            {
                Cmd.AddRange(CmdPara);
            }
            byte HeCheck = Cmd.CheckSum();
            Cmd.Add(HeCheck);
            Cmd.AddRange(new byte[] { 0x0d, 0x0a });

            return Cmd;

        }
    }

}
