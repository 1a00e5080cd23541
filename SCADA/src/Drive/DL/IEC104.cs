/*
 * Talks to IEC 60870-5-104 outstations by subscribing to the connection's events. On connect it
 * sends a STARTDT U frame and then, a second later, a general interrogation. Each received frame
 * goes through GetData, which reads the type identifier, decodes the supported ASDUs into values
 * named by area and object address, and copies them into listened registers. OnScan marks
 * registers Bad after silence, sends acknowledging S frames, and every fifteen seconds asks for
 * counter values. lastReceiveTime and sFrameRxIndex are written on the receive path and read on
 * the scan path.
 */
using SCADA.Attr;
using SCADA.Comm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace SCADA.Drive.DL
{
    //已测试通过
    [DisplayName("IEC60870-5-104")]
    [Company("国家电网")]
    [Description("此协议支持国符合网 IEC 60870-5-104 规约的电表")]
    [DefaultCommWay(typeof(TcpComm), Port = 2404)]
    public class IEC_104 : BaseProtocol
    {
        /// <summary>
        /// Time of the last decoded data; OnScan compares against it both to mark registers Bad
        /// and to decide when to send the next S frame.
        /// </summary>
        private DateTime lastReceiveTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Time of the last keep-alive S frame.
        /// </summary>
        private DateTime lastSFrameTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Time of the last fifteen-second check in OnScan; it is reset on every check, whether or
        /// not a counter request is sent.
        /// </summary>
        private DateTime lastYaoMaiTime { get; set; } = DateTime.UtcNow;



        /// <summary>
        /// 接收到的S帧的位置 (从服务器到客户端)
        /// </summary>
        private int sFrameRxIndex = 0;
        /// <summary>
        /// 发送的S帧的位置 (从客户端到服务器)
        /// </summary>
        private int sFrameTxIndex = 0;

        /// <summary>
        /// The address text goes through int.Parse, so non-numeric text throws FormatException
        /// before any setup runs.
        /// </summary>
        public IEC_104(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        /// <summary>
        /// Register areas are added before the null check so they exist even without a connection;
        /// only with a connection are the frame-length rule and the event handlers attached.
        /// </summary>
        public IEC_104(IComm comm, int address = 1)
        {
            Comm = comm;
            TargetDevice = "IEC60870-5-104";
            // Object addresses 16385 to 24576 map to 遥测 registers; CreateReg names values with the
            // same boundary.
            RegAreas.Add(new RegArea()
            {
                AreaName = "遥测",
                AreaDescription = "遥测数据,地址从16385开始",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.DoubleWord,
                AddressType = AddressType.DEC,
                OnceReadCnt = 1,
                RegSample = "遥测16385",
                RegRanges = new List<RegRange>()
                {
                    new RegRange(16385,24576)
                }
            });
            // Addresses 24577 to 32767 map to 遥脉 registers; OnScan uses 24577 as its threshold for
            // requesting counter values.
            RegAreas.Add(new RegArea()
            {
                AreaName = "遥脉",
                AreaDescription = "遥测数据,地址从24577开始",
                AddressWidth = AddressWidth.AddressLayoutInt32,
                RegDataType = RegDataType.DoubleWord,
                AddressType = AddressType.DEC,
                OnceReadCnt = 1,
                RegSample = "遥脉24577",
                RegRanges = new List<RegRange>()
                {
                    new RegRange(24577,32767)
                }
            });
            if (comm == null)
            {
                return;
            }
            // Frames are split by reading two bytes and taking the rest of the length from the
            // second byte, which is the APDU length field of a 104 header.
            comm.ResponseInfos.Add(new ResponseInfo(ResponseType.LengthAndUnknownLength)
            {
                Length = 2,
                ComputeLengthFromData = (data) =>
                {
                    return data[1];
                }
            });

            // If the link is already up, no Connected event will arrive for it, so the start
            // sequence is sent here; the Connected handler covers later connects.
            if (comm.ConnectState == ConnectStates.Connected)
            {
                SendSubscribe();
            }
            comm.Connected += Comm_Connected;
            comm.DataReceived += Comm_DataReceived;
        }

        private void Comm_Connected(object sender, EventArgs e)
        {
            SendSubscribe();
        }

        /// <summary>
        /// Sends STARTDT and then the general interrogation, blocking the calling thread (the
        /// constructor or the Connected handler) for one second between the two frames.
        /// </summary>
        private void SendSubscribe()
        {
            //发送U帧 STARTDT act
            List<byte> sFrame = new List<byte>()
            {
                0x68,
                0x04,   //APDU长度
                0x07,   //0000 0111  STARTDT act
                0x00,
                0x00,
                0x00
            };
            Comm.SendBytes(sFrame.ToArray());
            System.Threading.Thread.Sleep(1000);
            //发送总召唤命令
            List<byte> cmdSend = new List<byte>()
            {
                0x68, 0X0E,//APCI
                0x00,0x00,0x00,0x00,//TxRx
                0x64, //类型标识 总召唤ASDU
                0x01, //SQ+N 
                0x06,0x00, //传送原因  激活
                0x01,0x00,0x00,0x00,0x00, //公共地址2B+信息对象地址3B
                0x14 //QOI服务器查询信息体 站召唤
            };
            Comm.SendBytes(cmdSend.ToArray());
        }

        /// <summary>
        /// Exceptions from decoding, such as an index past the end of a short frame, are caught and
        /// logged here so they do not escape into the connection's event.
        /// </summary>
        private void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            try
            {
                GetData(e.ReceivedData.ToList());
            }
            catch (Exception ex)
            {
                ScadaExtersion.PrintTraceError($"{ex}");
            }
        }
        /// <summary>
        /// 根据规约解析返回的数据
        /// </summary>
        /// <param name="body"><see cref="IEC_104_Header"/></param>
        private void GetData(List<byte> body)
        {
            // Frames of six bytes or fewer, which covers bare S and U frames, are dropped here, so
            // only frames that carry a type identifier are parsed further.
            if (body.Count < 7)
            {
                return;
            }
            byte typeId = 0;
            try
            {
                typeId = body[6];
            }
            catch (Exception)
            {
            }
            var header = new IEC_104_Header(body.Take(6).ToList());
            // The send sequence number of each accepted frame is kept for OnScan to acknowledge;
            // control bytes 0A 00 give 5, and the next S frame then acknowledges 6.
            sFrameRxIndex = header.TxIndex;
            switch (header.FrameType)
            {
                case IEC104FrameType.IFrame:
                    break;
                case IEC104FrameType.SFrame:
                    break;
                case IEC104FrameType.UFrame:
                    Log.Info($"{Comm.CommInfo} 链路连接成功");
                    break;
                default:
                    break;
            }
            // Byte 8 is the position the outgoing commands use for the cause of transmission; it
            // is read before any type check, so a seven- or eight-byte frame throws here.
            byte qoi = body[8];
            IEC104TypeIds idType = (IEC104TypeIds)typeId;
            List<RegInfo> regs = new List<RegInfo>();
            // Only M_ME_NC_1 and M_IT_NA_1 produce register values; the other listed types are
            // accepted and ignored.
            switch (idType)
            {
                case IEC104TypeIds.M_ME_NA_1:
                    break;
                case IEC104TypeIds.M_ME_TA_1:
                    break;
                case IEC104TypeIds.M_ME_NB_1:
                    break;
                case IEC104TypeIds.M_ME_TB_1:
                    break;
                case IEC104TypeIds.M_ME_NC_1:
                    regs = Decode_M_ME_NC_1(body);
                    break;
                case IEC104TypeIds.M_ME_TC_1:
                    break;
                case IEC104TypeIds.M_ME_ND_1:
                    break;
                case IEC104TypeIds.M_ST_NA_1:
                    break;
                case IEC104TypeIds.M_ST_TA_1:
                    break;
                case IEC104TypeIds.M_ST_TB_1:
                    break;
                case IEC104TypeIds.M_SP_NA_1:

                    break;
                case IEC104TypeIds.M_SP_TA_1:
                    break;
                case IEC104TypeIds.M_SP_TB_1:
                    break;
                case IEC104TypeIds.M_DP_NA_1:
                    break;
                case IEC104TypeIds.M_DP_TA_1:
                    break;
                case IEC104TypeIds.M_DP_TB_1:
                    break;
                case IEC104TypeIds.M_BO_NA_1:
                    break;
                case IEC104TypeIds.M_BO_TA_1:
                    break;
                case IEC104TypeIds.M_PS_NA_1:
                    break;
                case IEC104TypeIds.M_IT_NA_1:
                    regs = Decode_M_IT_NA_1(body);
                    break;
                case IEC104TypeIds.M_IT_TA_1:
                    break;
                case IEC104TypeIds.M_EP_TA_1:
                    break;
                case IEC104TypeIds.M_EP_TB_1:
                    break;
                case IEC104TypeIds.M_EP_TC_1:
                    break;
                default:
                    break;
            }
            // Only decoded values whose name matches a listened register are applied.
            // lastReceiveTime moves only when something was decoded, so frames of unsupported
            // types count neither for the Bad timeout nor for the S frame timer.
            if (regs.Count > 0)
            {
                foreach (var item in regs)
                {
                    if (ListenReg.TryGetValue(item.RegName, out RegInfo reg))
                    {
                        UpdateReg(item, reg);
                    }
                }
                lastReceiveTime = DateTime.UtcNow;
            }
            // For M_ME_ND_1 the receive time is refreshed only when byte 8 equals 20 or 3.
            switch (idType)
            {
                case IEC104TypeIds.M_ME_ND_1:
                    if (qoi == 20 || qoi == 03)
                    {
                        Decode_M_ME_ND_1(body);
                        lastReceiveTime = DateTime.UtcNow;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same layout as the other decoders: the SQ bit is the top bit of byte 7, and the
        /// first object address is in bytes 12 to 14. In a sequence each element takes two bytes
        /// and only its first byte becomes the value; otherwise each object is five bytes, a
        /// three-byte address followed by a little-endian Int16.
        /// </summary>
        private List<RegInfo> Decode_M_ME_ND_1(List<byte> body)
        {
            int isSeq = (body[7] >> 7);
            List<RegInfo> items = new List<RegInfo>();
            if (isSeq == 1)
            {
                //连续信息体
                byte[] addrData = body.Skip(12).Take(4).ToArray();
                // Take(4) also picks up the first data byte, so that byte is cleared to leave a
                // 24-bit little-endian address; for example, 01 40 00 gives 16385.
                addrData[3] = 0;
                //得到首个地址
                int firstAddr = BitConverter.ToInt32(addrData.ToArray(), 0);
                byte[] valDatas = body.Skip(12 + 3).ToArray(); //以包含数据的结构失去的首个地址位置
                int addrOffset = 0; //地址偏移
                //连续地址不需要解析地址,直接从首个地址开始获取   
                for (int i = 0; i < valDatas.Length; i += 2)
                {
                    int currentAddr = firstAddr + addrOffset;
                    float currentVal = valDatas[i];
                    CreateReg(items, currentAddr, currentVal);
                    addrOffset++;
                }
            }
            else
            {
                //非连续  每一个地址封装一个数据点
                byte[] valDatas = body.Skip(12).ToArray();//无地址时的数据体
                int onePackageLength = 5; //一个信息体的长度是5 (包含3Byte地址)
                for (int i = 0; i < valDatas.Length;)
                {
                    //解析3个byte到4个byte
                    byte[] addrData = valDatas.Skip(i).Take(4).ToArray();
                    addrData[3] = 0;
                    //得到首个地址
                    int addr = BitConverter.ToInt32(addrData.ToArray(), 0);
                    float val = BitConverter.ToInt16(valDatas, i + 3);
                    CreateReg(items, addr, val);
                    i += onePackageLength;
                }

            }
            return items;
        }

        /// <summary>
        /// Decodes short float measurements. With SQ set, one address in bytes 12 to 14 is followed
        /// by five-byte elements (float plus quality byte), and the address rises by one per
        /// element. Without SQ, each object is eight bytes: address, float, quality. Both loops
        /// expect the objects to fill the rest of the frame exactly, because BitConverter throws
        /// when fewer than four bytes remain.
        /// </summary>
        private List<RegInfo> Decode_M_ME_NC_1(List<byte> body)
        {
            int isSeq = (body[7] >> 7);
            List<RegInfo> items = new List<RegInfo>();
            if (isSeq == 1)
            {
                //连续信息体
                byte[] addrData = body.Skip(12).Take(4).ToArray();
                addrData[3] = 0;
                //得到首个地址
                int firstAddr = BitConverter.ToInt32(addrData.ToArray(), 0);
                byte[] valDatas = body.Skip(12 + 3).ToArray(); //以包含数据的结构失去的首个地址位置
                int addrOffset = 0; //地址偏移
                //连续地址不需要解析地址,直接从首个地址开始获取   
                for (int i = 0; i < valDatas.Length; i += 5)
                {
                    int currentAddr = firstAddr + addrOffset;
                    float currentVal = 0;
                    // On a little-endian machine the bytes 00 00 80 3F read as 1.0.
                    currentVal = BitConverter.ToSingle(valDatas, i);
                    byte tag = valDatas[i+4];
                    CreateReg(items, currentAddr, currentVal);
                    addrOffset++;
                }
            }
            else
            {
                //非连续  每一个地址封装一个数据点
                byte[] valDatas = body.Skip(12).ToArray();//无地址时的数据体
                int onePackageLength = 1 + 3 + 4; //一个信息体的长度是8   3个Byte地址+4个Byte数据+1个Byte品质
                for (int i = 0; i < valDatas.Length;)
                {
                    //解析3个byte到4个byte
                    byte[] addrData = valDatas.Skip(i).Take(4).ToArray();
                    addrData[3] = 0;
                    //得到首个地址
                    int addr = BitConverter.ToInt32(addrData.ToArray(), 0);
                    float? val = BitConverter.ToSingle(valDatas, i + 3);
                    byte qulity = valDatas[i + 7];
                    CreateReg(items, addr, val);
                    i += onePackageLength;
                }

            }
            return items;
        }

        /// <summary>
        /// Decodes integrated totals. Each counter is a four-byte unsigned value converted to
        /// float, and its quality comes from the top three bits of the byte after it; the element
        /// layout matches Decode_M_ME_NC_1.
        /// </summary>
        private List<RegInfo> Decode_M_IT_NA_1(List<byte> body)
        {
            int isSeq = (body[7] >> 7);
            List<RegInfo> items = new List<RegInfo>();
            if (isSeq == 1)
            {
                //连续信息体
                byte[] addrData = body.Skip(12).Take(4).ToArray();
                addrData[3] = 0;
                //得到首个地址
                int firstAddr = BitConverter.ToInt32(addrData.ToArray(), 0);
                byte[] valDatas = body.Skip(12 + 3).ToArray(); //以包含数据的结构失去的首个地址位置
                int addrOffset = 0; //地址偏移
                //连续地址不需要解析地址,直接从首个地址开始获取   
                for (int i = 0; i < valDatas.Length; i += 5)
                {
                    float currentVal = (float)BitConverter.ToUInt32(valDatas, i);
                    // Any of the top three bits set marks the value Bad: 0x80 shifts to 4 and is
                    // Bad, while 0x1F shifts to 0 and is Good.
                    RegState regState = (valDatas[i + 4] >> 5) == 0 ? RegState.Good : RegState.Bad;
                    // CreateReg returns null for addresses at or below 16384, so this line relies
                    // on every address falling in the mapped ranges.
                    CreateReg(items, addrOffset + firstAddr, currentVal).State = regState;
                    addrOffset++;
                }
            }
            else
            {
                //非连续  每一个地址封装一个数据点
                byte[] valDatas = body.Skip(12).ToArray();//无地址时的数据体
                int onePackageLength = 8; //一个信息体的长度是8   3个Byte地址+4个Byte数据+1个Byte品质
                for (int i = 0; i < valDatas.Length;)
                {
                    //解析3个byte到4个byte
                    byte[] addrData = valDatas.Skip(i).Take(4).ToArray();
                    addrData[3] = 0;
                    //得到首个地址
                    int addr = BitConverter.ToInt32(addrData.ToArray(), 0);
                    float? val = null;
                    val = (float)BitConverter.ToUInt32(valDatas, i + 3) * 1f;
                    //品质  byte[7]的高三位bit7-bit6-bit5
                    RegState regState = (valDatas[i + 7] >> 5) == 0 ? RegState.Good : RegState.Bad;
                    CreateReg(items, addr, val).State = regState;
                    i += onePackageLength;
                }

            }
            return items;
        }

        /// <summary>
        /// Builds a value only when val is non-null and the address is above 16384, appends it to
        /// items, and returns it; in every other case it returns null and adds nothing.
        /// </summary>
        private RegInfo CreateReg(List<RegInfo> items, int addr, float? val)
        {
            if (val != null)
            {
                RegInfo regInfo = null;
                // Addresses above 24576 take the 遥脉 name and the rest above 16384 take the 遥测
                // name; for example, 24577 becomes 遥脉24577 and 16385 becomes 遥测16385.
                if (addr > 24576)
                {
                    //遥脉
                    if (addr > 16384)
                    {
                        // Int32 carries the float's raw bit pattern rather than a rounded value,
                        // so 1.0 gives 1065353216.
                        regInfo = new RegInfo
                        {
                            Protocol = this,
                            RegName = $"遥脉{addr}",
                            Int32 = BitConverter.ToInt32(BitConverter.GetBytes(val.Value), 0),
                            Float = val.Value,
                            LastUpdateTime = DateTime.Now,
                        };
                    }
                }
                else
                {
                    //遥测
                    if (addr > 16384)
                    {
                        regInfo = new RegInfo
                        {
                            Protocol = this,
                            RegName = $"遥测{addr}",
                            Int32 = BitConverter.ToInt32(BitConverter.GetBytes(val.Value), 0),
                            Float = val.Value,
                            LastUpdateTime = DateTime.Now,
                        };
                    }
                }

                if (regInfo != null)
                {
                    items.Add(regInfo);
                }
                return regInfo;
            }
            return null;
        }

        /// <summary>
        /// Returns true only while connected. Registers are marked Bad once nothing has been
        /// decoded for more than twice Comm.RespondTimeOut milliseconds, whether or not the link is
        /// up.
        /// </summary>
        protected override bool OnScan()
        {
            if ((DateTime.UtcNow - lastReceiveTime).TotalMilliseconds > Comm.RespondTimeOut*2)
            {
                foreach (var item in ListenReg.Values)
                {
                    item.State = RegState.Bad;
                }
            }
            if (Comm.ConnectState == ConnectStates.Connected)
            {
                // After three seconds without decoded data, an S frame goes out at most once every
                // three seconds, acknowledging one past the last received send number.
                if ((DateTime.UtcNow - lastReceiveTime).TotalSeconds >= 3 && (DateTime.UtcNow - lastSFrameTime).TotalSeconds >= 3)
                {
                    SendSFrame(sFrameRxIndex + 1);
                    lastSFrameTime = DateTime.UtcNow;
                }
                // The fifteen-second timer restarts on each check, even when no counter register
                // is listened to.
                if ((DateTime.UtcNow - lastYaoMaiTime).TotalSeconds > 15)
                {
                    lastYaoMaiTime = DateTime.UtcNow;
                    // A listened register at 24577 or above lies in the 遥脉 range, so counter
                    // values are requested, using the same byte layout as the general
                    // interrogation.
                    if (ListenReg.Values.Any(t=>t.Address>=24577))
                    {
                        //读取遥脉
                        List<byte> cmdSend = new List<byte>()
                        {
                            0x68, 0X0E,//APCI
                            0x00,0x00,0x00,0x00,//TxRx
                            0x65, //类型标识 电度召唤ASDU
                            0x01, //SQ+N 
                            0x06,0x00, //传送原因  激活
                            0x01,0x00,0x00,0x00,0x00, //公共地址2B+信息对象地址3B
                            0x14 //QOI服务器查询信息体 站召唤
                        };
                        Comm.SendBytes(cmdSend.ToArray());
                    }


                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Packs the 4-byte control field into one little-endian int: bit 0 marks an S frame, and
        /// the receive number starts at bit 17. For rxIndex 6 this gives 6&lt;&lt;17 | 1 =
        /// 0x000C0001, so the frame is 68 04 01 00 0C 00.
        /// </summary>
        private void SendSFrame(int rxIndex)
        {
            //使用IFrame帧和SFrame 帧
            List<byte> sframe = new List<byte>
                    {
                        0x68,
                        0x04,
                    };
            int i = rxIndex << 17;
            int j = sFrameTxIndex << 1;
            i = i | j;
            i = i | 0b0000_0000_0000_0001;//S帧的标识
            sframe.AddRange(BitConverter.GetBytes(i));
            Comm.SendBytes(sframe);
            // The logged tx value is the shifted number j, not sFrameTxIndex itself.
            Log.Info($"发送s帧,rx:{rxIndex},tx:{j}");
        }

        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return new ExecuteResult<bool>(true);
        }

        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return default;
        }

        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            return null;
        }
    }





    internal class IEC104DataItem
    {
        public double Value { get; set; }
        public bool IsGood { get; set; }
    }

    /// <summary>
    /// Splits the six-byte APCI into its start byte, length, frame type and both sequence numbers.
    /// </summary>
    public class IEC_104_Header
    {
        /// <summary>
        /// 起始字符
        /// </summary>
        public byte Start { get; set; }
        /// <summary>
        /// APDU的长度
        /// </summary>
        public byte ApduLen { get; set; }
        /// <summary>
        /// 控制域的第一个8位位组的第一位/第二位
        /// </summary>
        public IEC104FrameType FrameType { get; set; }
        /// <summary>
        /// 发送报文序列号
        /// </summary>
        public int TxIndex { get; set; }
        /// <summary>
        /// 接收报文序列号
        /// </summary>
        public int RxIndex { get; set; }
        public IEC_104_Header()
        {
        }
        public IEC_104_Header(List<byte> data)
        {
            if (data?.Count == 6)
            {
                Start = data[0];
                ApduLen = data[1];
                // The frame type is in the low bits of the first control byte: bit 0 clear is an
                // I frame, 01 an S frame and 11 a U frame. Sequence numbers are 15-bit
                // little-endian values shifted right past their flag bit.
                FrameType = (IEC104FrameType)((data[2] & 0b0000_0001) == 0 ? 0 : data[2] & 0b0000_0011);
                // Example: control bytes 0A 00 give 0x000A >> 1 = 5.
                TxIndex = ((data[3] << 8) + data[2]) >> 1;
                RxIndex = ((data[5] << 8) + data[4]) >> 1;
            }
        }
    }
}
