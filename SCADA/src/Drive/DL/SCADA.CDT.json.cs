/*
 * Decodes CDT frames that a device pushes over the connection without being asked.
 * Comm_DataReceived appends each chunk to RXBuff under a lock, cuts complete frames out at the
 * triple EB 90 sync pattern and hands each one to DecodeData. DecodeData splits a frame into
 * 6-byte words and turns telemetry, status and pulse words into named RegInfo values. It then
 * applies those whose names are in ListenReg through UpdateReg. OnScan sends nothing: it judges
 * the link by the time of the last decoded frame, kept in lastReviceDate, and restarts the
 * connection when the stream stops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SCADA.Comm;

namespace SCADA.Drive.DL
{
    [DisplayName("CDT")]
    [Attr.Company("国家电网")]
    [Description("此协议支持国符合网 CDT 规约的电表")]
    public class CDT : BaseProtocol
    {
        /// <summary>
        /// Bytes received but not yet framed; shared by successive DataReceived events and also
        /// used as the lock object, so one event finishes framing before another event's bytes are
        /// appended.
        /// </summary>
        private ConcurrentList<byte> RXBuff { get; set; } = new ConcurrentList<byte>();

        /// <summary>
        /// Set one hour in the past so that OnScan reports no reception until the first frame has
        /// been decoded.
        /// </summary>
        private DateTime lastReviceDate { get; set; } = DateTime.UtcNow.AddHours(-1);
        /// <summary>
        /// Set to construction time, so the first restart can happen no sooner than 30 seconds
        /// after start.
        /// </summary>
        private DateTime lastRestartTime { get; set; } = DateTime.UtcNow;

        #region 构造函数
        /// <summary>
        /// An empty or null address becomes 1; any other text must parse as an integer or
        /// Int32.Parse throws.
        /// </summary>
        public CDT(IComm comm, string address) : this(comm, string.IsNullOrEmpty(address) ? 1 : Int32.Parse(address))
        {
          
        }

        public CDT(IComm comm, int address = 1)
        {
            Comm = comm;
            TargetDevice = "CDT";
            // Status points are single bits; the range spans 8192 addresses starting at 16385.
            RegAreas.Add(new RegArea()
            {
                AreaName = "遥信",
                AreaDescription = "遥信,地址从0开始",
                AddressWidth = AddressWidth.AddressLayoutBit,
                RegDataType = RegDataType.Bit,
                AddressType = AddressType.DEC,
                OnceReadCnt = 1,
                RegSample = "遥信0~10",
                RegRanges = new List<RegRange>() { new RegRange(16385, 16385 + 8192 - 1) }
            });
            // Telemetry points use the same 16385 to 24576 range as the status points.
            RegAreas.Add(new RegArea()
            {
                AreaName = "遥测",
                AreaDescription = "遥测数据,地址从0开始",
                AddressWidth = AddressWidth.AddressLayoutInt16,
                RegDataType = RegDataType.DoubleWord,
                AddressType = AddressType.DEC,
                OnceReadCnt = 1,
                RegSample = "遥测0~10",
                RegRanges = new List<RegRange>() { new RegRange(16385, 16385 + 8192 - 1) }
            });
            // Pulse counters take the following 8192-address block, ending at 32767.
            RegAreas.Add(new RegArea()
            {
                AreaName = "遥脉",
                AreaDescription = "遥脉,地址从0开始",
                AddressWidth = AddressWidth.AddressLayoutInt16,
                RegDataType = RegDataType.DoubleWord,
                AddressType = AddressType.DEC,
                OnceReadCnt = 1,
                RegSample = "遥脉0~10",
                RegRanges = new List<RegRange>() { new RegRange(16385 + 8192, 16384 + 8192 + 8192 - 1) }
            });
            // Without a connection the areas stay available for configuration, but no data handler
            // is attached.
            if (comm == null)
            {
                return;
            }
            comm.ResponseInfos = new List<ResponseInfo> { new ResponseInfo(ResponseType.UnKnown) };
            var connectState = comm.ConnectState;
            // Incoming bytes reach the driver only through this event.
            comm.DataReceived += Comm_DataReceived;
        }
        #endregion

        #region 暴露给外部的方法
        /// <summary>
        /// Returns true while a frame was decoded within the last 10 seconds. Otherwise
        /// Comm.Restart is called at most once per 30 seconds: with no data since start, the first
        /// restart comes at the first scan more than 30 s after construction, then again 30 s after
        /// each restart for as long as scans continue.
        /// </summary>
        protected override bool OnScan()
        {
            bool isReceiving = (DateTime.UtcNow - lastReviceDate).TotalSeconds < 10;
            if (!isReceiving)
            {
                if ((DateTime.UtcNow - lastRestartTime).TotalSeconds > 30)
                {
                    lastRestartTime = DateTime.UtcNow;
                    Comm.Restart();
                }
            }
            return isReceiving;
        }

        /// <summary>
        /// Appends the new chunk, then cuts frames out in a loop. It finds the sync pattern and
        /// drops the bytes before it. It removes and decodes a frame once the 12 header bytes plus
        /// 6 bytes per announced information word are buffered. Example: a count byte of 2 gives
        /// dataLength 12, so the frame is 24 bytes and is taken only when 24 bytes from the sync
        /// start are present.
        /// </summary>
        private void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            lock (RXBuff)
            {
                RXBuff.AddRange(e.ReceivedData);

                int dataLength = 0;
                int receiveIndex = 0;
                // Twelve bytes is the smallest frame: the 6-byte sync word plus the 6-byte control
                // word.
                while (RXBuff.Count >= 12)
                {
                    bool isHaveSynFlag = false;
                    int i;
                    // The search stops 8 bytes before the end, so a sync pattern whose count byte
                    // is still arriving is left in the buffer for the next event.
                    for (i = 0; i < RXBuff.Count - 8; i++)
                    {
                        //收到连续的3个组合，才可开始检查报文

                        if (RXBuff[i] == 0xEB && RXBuff[i + 1] == 0x90 && RXBuff[i + 2] == 0xEB &&
                            RXBuff[i + 3] == 0x90 && RXBuff[i + 4] == 0xEB && RXBuff[i + 5] == 0x90)
                        {
                            // Byte 8 is the third byte of the control word, read as the number of
                            // 6-byte information words; a value of 3 is treated as a frame with no
                            // information words.
                            if (RXBuff[i + 8] == 3)
                            {
                                dataLength = 0;
                            }
                            else
                            {
                                dataLength = RXBuff[i + 8] * 6;
                            }

                            receiveIndex = i;
                            isHaveSynFlag = true;
                            break;
                        }
                    }

                    // With no sync pattern found, all buffered bytes are kept and the loop waits
                    // for the next event.
                    if (!isHaveSynFlag)
                    {
                        //等待收到连续的3个组合，才可开始检查报文,等待下次接收检查.
                        break;
                    }

                    // Bytes before the sync pattern cannot start a frame and are removed, so the
                    // frame now begins at index 0.
                    if (receiveIndex != 0)
                    {
                        var discardData = RXBuff.GetAndRemoveRange(0, receiveIndex);
                        Log.Warn("收到同步标志,丢弃无效数据:" + discardData.ByteToHexStr());
                    }

                    // dataLength still applies after the removal because it was read relative to
                    // the sync start; a partial frame stays buffered for the next event.
                    if (RXBuff.Count < dataLength + 12)
                    {
                        //等待完整数据，等待下次接收检查
                        break;
                    }

                    // The frame is removed before decoding, so a frame that fails to decode is not
                    // tried again.
                    List<byte> decodeData = RXBuff.GetAndRemoveRange(0, (dataLength + 12)).ToList();

                    DecodeData(decodeData);
                }

            }
        }

        /// <summary>
        /// Walks the frame in 6-byte words counted by kCount. Word 0 must be the sync pattern, word
        /// 1 is the control word whose second byte is only logged, and every later word is decoded
        /// by its first byte. Results are gathered in a dictionary first, so an exception while
        /// decoding discards the frame before any register is updated.
        /// </summary>
        private void DecodeData(List<byte> receivedata)
        {
            try
            {
                // Stamped before the frame is checked, so even a header-only frame or one with a
                // bad sync word keeps OnScan reporting reception.
                lastReviceDate = DateTime.UtcNow;
                // Register timestamps use local time, while the reception check uses UTC.
                var readTime = DateTime.Now;
                int kCount = 0;
                string regType = "";
                var result = new Dictionary<string, RegInfo>();
                // A header-only frame carries no values.
                if (receivedata.Count == 12)
                    return;

                // regType is cleared for every word, so a word whose first byte falls outside
                // all three ranges is skipped.
                for (int i = 0; i < receivedata.Count; kCount++, i += 6)
                {
                    var headAndData = receivedata.Skip(i).Take(6).ToArray();
                    if (kCount == 0)
                    {
                        if (headAndData[0] == 0xEB && headAndData[1] == 0x90 && headAndData[2] == 0xEB &&
                            headAndData[3] == 0x90 && headAndData[4] == 0xEB && headAndData[5] == 0x90)
                        {
                            continue;
                        }

                        Log?.Error("CDT 协议头不正确," + ScadaExtersion.ByteToHexStr(headAndData));
                        return;
                    }

                    if (kCount == 1)
                    {
                        // The frame type is only logged; it does not choose how the later words
                        // are decoded.
                        if (headAndData[1] == 0x61)
                            Log?.Info("重要遥测(A帧)");
                        else if (headAndData[1] == 0xC2)
                            Log?.Info("次要遥测(B帧)");
                        else if (headAndData[1] == 0xB3)
                            Log?.Info("一般遥测(C帧)");
                        else if (headAndData[1] == 0xF4)
                            Log?.Info("遥信状态(D1帧)");
                        else if (headAndData[1] == 0x85)
                            Log?.Info("电能脉冲记数值(D2帧)");

                        else
                        {
                            Log?.Warn($"未定义功能码{headAndData[1]}");
                        }
                    }
                    else
                    {
                        // The first byte of an information word selects the point type and which
                        // group of points the word carries.
                        byte dateRangeSign = headAndData[0];
                        regType = "";
                        if (dateRangeSign >= 0x00 && dateRangeSign <= 0x7F)
                        {
                            regType = "遥测";
                        }
                        else if (dateRangeSign >= 0xA0 && dateRangeSign <= 0xDF)
                            regType = "遥脉";

                        else if (dateRangeSign >= 0xF0 && dateRangeSign <= 0xFF)
                            regType = "遥信";
                        //遥测数据
                        if (regType == "遥测")
                        {
                            // Each telemetry word carries two values: with first byte 0x05, bytes
                            // 1 and 2 become 遥测10 and bytes 3 and 4 become 遥测11.
                            int yaoCeIndex = headAndData[0];
                            //解析第一个遥测序号整数
                            var yaoCeReg1 = DecodeToYaoCeReg($"{regType}{yaoCeIndex * 2}", headAndData.Skip(1)
                                .Take(2).ToList(), readTime);
                            var yaoCeReg2 = DecodeToYaoCeReg($"{regType}{yaoCeIndex * 2 + 1}", headAndData.Skip(3)
                                .Take(2).ToList(), readTime);
                            // A later word producing the same point name overwrites the earlier
                            // value.
                            result[yaoCeReg1.RegName] = yaoCeReg1;
                            result[yaoCeReg2.RegName] = yaoCeReg2;
                        }
                        //遥信数据
                        else if (regType == "遥信")
                        {
                            // Bytes 1 to 4 form a 32-bit field through BitConverter, whose byte
                            // order follows the platform. Bit k becomes status point (first byte -
                            // 0xF0) * 32 + k, so first byte 0xF1 and k = 5 give 遥信37.
                            var yaoXinAddress = BitConverter.ToInt32(headAndData, 1);
                            for (int k = 0; k < 32; k++)
                            {
                                string regName = $"遥信{(dateRangeSign - 0xF0) * 32 + k}";
                                result[regName] = new RegInfo()
                                {
                                    RegName = regName,
                                    Value = (yaoXinAddress >> k) & 1,
                                    LastUpdateTime = readTime
                                };
                            }
                        }
                        else if (regType == "遥脉")
                        {
                            // The pulse index is the first byte minus 0xA0, so 0xA3 gives 遥脉3,
                            // decoded from bytes 1 to 4.
                            int yaoMaiAddress = headAndData[0] - 0xA0;
                            var reg = DecodeToYaoMaiReg($"遥脉{yaoMaiAddress}",
                                headAndData.Skip(1).Take(4).ToList(), readTime);
                            result[reg.RegName] = reg;
                        }
                    }
                }

                // Only points already listened to are updated; all other decoded values are
                // dropped.
                foreach (var reg in result)
                {
                    if (ListenReg.TryGetValue(reg.Key, out var oldReg))
                    {
                        UpdateReg(reg.Value, oldReg);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decodes a 2-byte value whose low byte is src[0]; the low three bits of src[1] supply
        /// bits 8 to 10. When the sign flag checked through BitHelper.GetBit(src[1], 3) is set,
        /// 2048 is subtracted. Example: src = {0x34, 0x02} gives (2 &lt;&lt; 8) + 0x34 = 564, and
        /// if the flag is set as well the result is 564 - 2048 = -1484.
        /// </summary>
        private RegInfo DecodeToYaoCeReg(string regName, List<byte> src, DateTime updateTime)
        {
            int value = 0;
            if (BitHelper.GetBit(src[1], 3))
            {
                value = ((src[1] & 0x07) << 8) + src[0] - 2048;
            }
            else
            {
                value = ((src[1] & 0x07) << 8) + src[0];
            }

            //检查质量码参考标准QDSP 01-331
            bool isIllegal = BitHelper.GetBit(src[1], 7) || BitHelper.GetBit(src[1], 6);

            // A set quality flag in src[1] only marks the state as Error; the decoded value is
            // still delivered.
            return new RegInfo()
            {
                RegName = regName,
                LastUpdateTime = updateTime,
                Value = value,
                State = isIllegal ? RegState.Error : RegState.Right
            };
        }

        /// <summary>
        /// Reads the four bytes as one 32-bit integer and keeps its low 27 bits through the mask
        /// 0x7FFFFFF; the flag checked on src[3] sets the Error state. Example: bytes {0x10, 0x27,
        /// 0x00, 0x00} on a little-endian machine give 10000.
        /// </summary>
        private RegInfo DecodeToYaoMaiReg(string regName, List<byte> src, DateTime updateTime)
        {
            var value = BitConverter.ToInt32(src.ToArray(), 0) & 0x7FFFFFF;
            bool isIllegal = BitHelper.GetBit(src[3], 3);
            return new RegInfo()
            {
                RegName = regName,
                LastUpdateTime = updateTime,
                Value = value,
                State = isIllegal ? RegState.Error : RegState.Right
            };
        }

        /// <summary>
        /// The driver only listens, so writes always report failure.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return false;
        }

        /// <summary>
        /// Values arrive only through received frames; explicit reads return null.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return null;
        }

        /// <summary>
        /// No command is ever sent to the device.
        /// </summary>
        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            return null;
        }
        #endregion

    }
}
