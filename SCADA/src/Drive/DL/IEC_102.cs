/*
 * Polls electricity meters over a byte-framed link and turns their replies into register values.
 * One instance owns the shared communication object. The owner registers frame-length rules, sends
 * a fixed frame on each connection, and on each scan sends one request per record type in use. It
 * then waits for replies that the receive handler copies into a buffer and signals through an
 * event. Other instances on the same link send nothing and decode each frame as it arrives.
 * DataDecode splits a reply into fixed-length records, reads their BCD fields as a timestamp and
 * scaled numbers, and writes the record whose line number matches DeviceAddress into the listened
 * registers.
 */
namespace SCADA.Drive.DL
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SCADA.Comm;

    /// <summary>
    /// Driver whose registers are named by the keys of FuntionCode. Index 0 of each group is the
    /// record timestamp shown as a string. Index n above 0 reads the n-th decoded value of the
    /// record type given by CmdNum. The first connected scan copies Index into RegInfo.Address and
    /// CmdNum into AreaName, and decoding finds registers only through those two fields.
    /// </summary>
    [DisplayName("IEC60870-5-102")]
    [Description("此协议支持国符合网 IEC60870-5-102 规约的电表")]
    [Attr.Company("国家电网")]
    [Attr.DefaultCommWay(typeof(TcpComm), Port = 2404)]
    public class IEC_102 : BaseProtocol, IDLT645
    {
        /// <summary>
        /// Auto-reset event set once per received frame while this instance owns the link. A frame
        /// that arrives before PowerUpdate starts waiting leaves the event signalled, and the next
        /// WaitOne returns at once.
        /// </summary>
        private readonly AutoResetEvent dataReceivedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds only the latest received frame, because the handler clears it before each copy. It
        /// is guarded by its own lock because the handler and PowerUpdate run on different threads.
        /// </summary>
        private readonly List<byte> receiveBuffer = new List<byte>();
        /// <summary>
        /// Register descriptions grouped by record type, built on the first connected scan. If no
        /// listened register name is a FuntionCode key, it stays empty and is rebuilt on every
        /// scan.
        /// </summary>
        private Dictionary<int, List<DLT645DetectionItem>> tags = new Dictionary<int, List<DLT645DetectionItem>>();

        /// <summary>
        /// Key is the record type byte, found at offset 11 of a reply. Item1 is the length of one
        /// record in bytes, Item2 the number of values in it, and Item3 the group name. The lengths
        /// are 9 header bytes plus the values: 9 + 4×4 = 25, 9 + 20×4 = 89, and 9 + 4×3 + 14×2 =
        /// 49.
        /// </summary>
        private Dictionary<int, Tuple<int, int, string>> cmdInfo = new Dictionary<int, Tuple<int, int, string>>()
        {
            { 0x10, new Tuple<int,int,string>(25,4,"电量")},
            { 0x11, new Tuple<int,int,string>(89,20,"分时电量")},
            { 0x13, new Tuple<int,int,string>(49,18,"瞬时值")}
        };


        /// <summary>
        /// Set to the current time at construction so that registers are not marked Bad on the
        /// first scans. It moves forward only when a decoded record matches this device's address.
        /// </summary>
        private DateTime lastUpdateTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// 功能码与寄存器下标对应关系
        /// </summary>
        public Dictionary<string, DLT645DetectionItem> FuntionCode { get; } = new Dictionary<string, DLT645DetectionItem>
        {
            #region 分时电量
            {
                "分时值时间", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    RegViewType = RegViewType.String,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 0,
                    DecimalPlaces = 2
                }
            },
            {
                "正向有功总", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 1,
                    DecimalPlaces = 2,
                    Unit="kWH"
                }
            },
            {
                "正向有功峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 2,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "正向有功平", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 3,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "正向有功谷", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 4,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "正向有功尖峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 5,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            } ,
            {
                "感性无功总", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 6,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "感性无功峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 7,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "感性无功平", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 8,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "感性无功谷", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 9,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "感性无功尖峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 10,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "容性无功总", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 11,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "容性无功峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 12,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "容性无功平", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 13,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "容性无功谷", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 14,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "容性无功尖峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 15,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "反向有功总", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 16,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "反向有功峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 17,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "反向有功平", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 18,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "反向有功谷", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 19,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            {
                "反向有功尖峰", new DLT645DetectionItem()
                {
                    GroupName = "分时电量",
                    ByteCount = 4,
                    FunCode = "11", CmdNum = 0x11,
                    Index = 20,
                    DecimalPlaces = 2,
                    Unit="kWH"

                }
            },
            #endregion

            #region 电量
            {
                "总电量时间", new DLT645DetectionItem()
                {
                    GroupName = "电量",
                    ByteCount = 4,
                    RegViewType = RegViewType.String,
                    FunCode = "10", 
                    CmdNum = 0x10,
                    Index = 0,
                    DecimalPlaces = 2
                }
            },
            {
                "正向有功总电量", new DLT645DetectionItem()
                {
                    GroupName = "电量",
                    ByteCount = 4,
                    FunCode = "10",
                    CmdNum = 0x10,
                    Index = 1,
                    DecimalPlaces = 2,
                    Unit="kWH"
                }
            },
            {
                "感性无功总电量", new DLT645DetectionItem()
                {
                    GroupName = "电量",
                    ByteCount = 4,
                    FunCode = "10",
                    CmdNum = 0x10,
                    Index = 2,
                    DecimalPlaces = 2,
                    Unit="kWH"
                }
            },
            {
                "容性无功总电量", new DLT645DetectionItem()
                {
                    GroupName = "电量",
                    ByteCount = 4,
                    FunCode = "10",
                    CmdNum = 0x10,
                    Index = 3,
                    DecimalPlaces = 2,
                    Unit="kWH"                }
            },
            {
                "反向有功总电量", new DLT645DetectionItem()
                {
                    GroupName = "电量",
                    ByteCount = 4,
                    FunCode = "10",
                    CmdNum = 0x10,
                    Index = 4,
                    DecimalPlaces = 2,
                    Unit="kWH"
                }
            },
            #endregion

            #region 瞬时值
            {
                "瞬时值时间", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 4,
                    RegViewType = RegViewType.String,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 0,
                    DecimalPlaces = 2
                }
            },
            {
                "瞬时总有功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 1,
                    DecimalPlaces = 4,
                    Unit="kW"

                }
            },
            {
                "瞬时A相有功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 2,
                    DecimalPlaces = 4,
                    Unit="kW"

                }
            },
            {
                "瞬时B相有功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 3,
                    DecimalPlaces = 4,
                    Unit="kW"

                }
            },
            {
                "瞬时C相有功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 4,
                    DecimalPlaces = 4,
                    Unit="kW"

                }
            } ,
            {
                "瞬时无功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 5,
                    DecimalPlaces = 2,
                    Unit="kW"

                }
            },
            {
                "瞬时A相无功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 6,
                    DecimalPlaces = 2,
                    Unit="kvar"

                }
            },
            {
                "瞬时B相无功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 7,
                    DecimalPlaces = 2,
                    Unit="kvar"

                }
            },
            {
                "瞬时C相无功功率", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 8,
                    DecimalPlaces = 2,
                    Unit="kvar"

                }
            },
            {
                "瞬时总功率因数", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 9,
                    DecimalPlaces = 2,
                    Unit="kvar"

                }
            },
            {
                "瞬时A相功率因素", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 10,
                    DecimalPlaces = 2,

                }
            },
            {
                "瞬时B相功率因素", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 11,
                    DecimalPlaces = 2,

                }
            },
            {
                "瞬时C相功率因素", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 12,
                    DecimalPlaces = 2,

                }
            },
            {
                "A相电流", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 13,
                    DecimalPlaces = 2,
                    Unit="A"

                }
            },
            {
                "B相电流", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 14,
                    DecimalPlaces = 2,
                    Unit="A"

                }
            },
            {
                "C相电流", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 15,
                    DecimalPlaces = 2,
                    Unit="A"

                }
            },
            {
                "A相电压", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 16,
                    DecimalPlaces = 2,
                    Unit="V"

                }
            },
            {
                "B相电压", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 17,
                    DecimalPlaces = 2,
                    Unit="V"

                }
            },
            {
                "C相电压", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    FunCode = "13",
                    CmdNum = 0x13,
                    Index = 18,
                    DecimalPlaces = 2,
                    Unit="V"
                }
            }
            #endregion
        };

        /// <summary>
        /// Leaves Comm, DeviceAddress and the handlers unset, so this instance cannot scan until
        /// configured elsewhere.
        /// </summary>
        public IEC_102()
        {
        }

        /// <summary>
        /// The address text is parsed as a decimal integer, so non-numeric text throws here before
        /// any link setup.
        /// </summary>
        public IEC_102(IComm comm, string address) : this(comm, int.Parse(address))
        {
        }

        /// <summary>
        /// The first instance built on a link claims it as Owner, and only the owner talks on the
        /// link. Every instance, owner or not, subscribes to received data.
        /// </summary>
        public IEC_102(IComm comm, int address = 0x01)
        {
            Comm = comm;
            this.TargetDevice = "IEC60870-5-102";
            this.DeviceAddress = address;
            if (comm != null)
            {
                // Claims the link only if no other instance has done so, so later instances
                // sharing the link become passive decoders.
                if (Comm.Owner == null)
                {
                    Comm.Owner = this;
                }

                if (Comm.Owner == this)
                {
                    // Frame splitting rule for this link. A frame whose first byte is 0x10 is
                    // taken as 3 bytes. Any other frame is 3 bytes plus a 16-bit little-endian
                    // count read from bytes 1 and 2. For example, bytes 0x20 and 0x01 give 0x0120
                    // + 3 = 291 bytes.
                    this.Comm.ResponseInfos.Add(new ResponseInfo(ResponseType.LengthAndUnknownLength)
                    {
                        Length = 3,
                        ComputeLengthFromData = (data) =>
                        {
                            return data[0] == 0x10 ? 3 : ((data[2] << 8) + data[1]) + 3;
                        }
                    });
                    // The handshake is repeated on each Connected event, so a reconnected link is
                    // set up again before the next scan.
                    comm.Connected += Comm_Connected;
                    // If the link is already up, the Connected event will not fire for this
                    // subscriber, so the handshake is started here. It runs on a worker task so
                    // that the constructor does not block on the send and read.
                    if (comm.ConnectState == ConnectStates.Connected)
                    {
                        Task.Run(() => { HandShark(); });
                    }
                }

                // Every instance listens, including non-owners, which decode frames that the
                // owner's requests produce.
                comm.DataReceived += Comm_DataReceived;
            }
        }

        /// <summary>
        /// Owner and non-owner take different paths. A non-owner decodes the frame at once on the
        /// receiving thread. The owner only stores it and signals, because PowerUpdate decodes it
        /// on the scanning thread.
        /// </summary>
        private void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
            if (Comm.Owner != this)
            {
                this.DataDecode(e.ReceivedData);
            }
            else
            {
                // Replaces rather than appends, so a frame not yet read by PowerUpdate is
                // overwritten by the next one.
                lock (receiveBuffer)
                {
                    receiveBuffer.Clear();
                    receiveBuffer.AddRange(e.ReceivedData);
                }
                dataReceivedEvent.Set();
            }

           
        }

        private void Comm_Connected(object sender, EventArgs e)
        {
            this.HandShark();
        }

        /// <summary>
        /// Sends a fixed frame and reads a 6-byte reply. The reply and the read result are not
        /// checked, so a failed handshake does not stop later scans. Calls from non-owners do
        /// nothing.
        /// </summary>
        private void HandShark()
        {
            if (this.Comm.Owner == this)
            {
                List<byte> data = new List<byte>() { 0x68, 0x11, 0x00, 0x68, 0x4E, 0xFF, 0x69, 0x01, 0x05, 0x00, 0x00, 0x70, 0x08, 0xD5, 0xD5, 0xD5, 0xD5, 0xD5, 0xD5, 0xD5, 0xD5, 0xDC, 0x16 };

                if (Comm.SendBytes(data))
                {
                    Comm.ReadBytes(new List<ResponseInfo>() { new ResponseInfo(ResponseType.Length) { Length = 6 } });
                }
            }
        }


        /// <summary>
        /// Requests one record type and decodes each long reply until a short one arrives. It
        /// returns false only when the request cannot be sent, or when no frame arrives within
        /// RespondTimeOut (used as milliseconds) before the first reply. It returns true as soon as
        /// any frame has been received, even if that frame decodes to nothing.
        /// </summary>
        private bool PowerUpdate(byte recordAddr,int bodyItemLen,int itemCount)
        {
            // The record type byte is placed at offset 11. The checksum below starts at offset 4.
            List<byte> data = new List<byte>() { 0x68, 0x0E, 0x00, 0x68, 0x4B, 0xFF, 0x66, 0x01, 0x05, 0x01, 0x00, recordAddr,0xFF };
            // Asks for data stamped 15 minutes before the local time.
            var date = DateTime.Now.AddMinutes(-15);
            // Each date field is written as BCD by reading its two decimal digits as hex. For
            // example, minute 37 becomes "37" and then byte 0x37, and year 2025 becomes 25 and
            // then 0x25.
            data.AddRange(new byte[] { Convert.ToByte((date.Year % 100).ToString("D2"), 16), Convert.ToByte(date.Month.ToString("D2"), 16), Convert.ToByte(date.Day.ToString("D2"), 16), Convert.ToByte(date.Hour.ToString("D2"), 16), Convert.ToByte(date.Minute.ToString("D2"), 16) });
            // The checksum is the sum of every byte from offset 4 to the end, kept to its low 8
            // bits. For example, bytes totalling 0x1A3 give 0xA3. The 0x16 byte is appended after
            // the checksum and is not part of the sum.
            var cs = (data.Skip(4).ToList().Sum(t => t) & 0xFF);
            data.Add((byte)cs);
            data.Add(0x16);
            bool ret = false;


            if (Comm.SendBytes(data))
            {
                List<byte> rec;
                while (true)
                {
                    // A timeout ends the wait with the current ret: false if nothing has arrived
                    // yet, true after at least one frame.
                    if (!dataReceivedEvent.WaitOne(Comm.RespondTimeOut))
                    {
                        return ret;
                    }

                    // Copies the buffer under its lock so that the decode below works on a
                    // snapshot that the receive handler cannot change.
                    ret = true;
                    rec = new List<byte>();
                    lock (receiveBuffer)
                    {
                        rec.AddRange(receiveBuffer);
                    }

                    if (rec.Count == 0)
                    {
                        return ret;
                    }

                    // A frame of 12 bytes or fewer ends the exchange. Longer frames are decoded,
                    // and the loop waits for another frame.
                    if (rec.Count <= 12)
                    {
                        break;
                    }

                    this.DataDecode(rec);
                }

                // A short frame whose second byte is 0x85 restarts the link after the exchange.
                if (rec.Count > 1 && rec[1] == 0x85)
                    Comm.Restart();
            }
            

            return ret;
        }

        /// <summary>
        /// Returns false for an empty frame, for a short frame whose second byte is 0x85, for a
        /// long frame of 11 bytes or fewer, or for an unknown record type. Otherwise it returns
        /// true, even when no record matched this device. Registers change only when a record's
        /// line number equals DeviceAddress written as four digits.
        /// </summary>
        private bool DataDecode(List<byte> rec)
        {
            if (rec == null || rec.Count == 0)
            {
                return false;
            }

            // Frames starting with 0x10 carry no records. They only report success or failure,
            // depending on byte 1.
            if(rec[0]== 0x10)
            {
                if (rec.Count > 1 && rec[1] == 0x85) 
                {
                    return false;
                }

                return true;
            }

            if (rec.Count <= 11)
            {
                return false;
            }

            Dictionary<string,IEC102Item> updatedItems = new Dictionary<string, IEC102Item>();
            // Byte 11 selects the record layout in cmdInfo, and the records themselves start at
            // byte 12.
            var cmdType = rec[11];
            if (!this.cmdInfo.TryGetValue(cmdType, out var cmdItem))
            {
                return false;
            }

            var body = rec.Skip(12).ToArray();
            int itembytelen = cmdItem.Item1;
            int itemCount = cmdItem.Item2;


            // Walks the body one record at a time. For type 0x10 the records start at offsets 0,
            // 25 and 50.
            for (int i = 0; i < body.Length-itembytelen; i+= itembytelen)
            {
                try
                {
                    // A record whose first byte is 0xE1 is skipped without decoding.
                    if (body[i] == 0xE1)
                        continue;
                    // The line number is bytes 2 and then 1 of the record, each as two hex digits.
                    // Bytes 0x01 and 0x00 give "0001", which matches DeviceAddress 1 formatted as
                    // D4.
                    var lineNo1 = string.Format("{0:X2}{1:X2}", body[i + 2], body[i + 1]);
                    var item = new IEC102Item() { LineNo=lineNo1,CmdType = cmdType, DataBody = body.ToList().GetRange(i, itembytelen) };
                    // Bytes 3 to 8 of the record are BCD year, month, day, hour, minute and
                    // second. The year is prefixed with "20".
                    var timestamp = item.DataBody.Skip(3).Take(6).ToList();

                    // Each byte's hex text is parsed as a decimal number, so 0x17 becomes 17. A
                    // byte such as 0x1A fails to parse, and an invalid date throws. Either way the
                    // outer handler drops the whole record.
                    item.TimeFlag = new DateTime(int.Parse("20" + timestamp[0].ToString("X2")), int.Parse(timestamp[1].ToString("X2")), int.Parse(timestamp[2].ToString("X2")), int.Parse(timestamp[3].ToString("X2")), int.Parse(timestamp[4].ToString("X2")), int.Parse(timestamp[5].ToString("X2")));

                    for (int j = 0; j < itemCount; j++)
                    {
                        try
                        {
                            // Types 0x10 and 0x11 hold only 4-byte values from offset 9, each with
                            // two decimal places.
                            if (cmdType == 0x10 || cmdType == 0x11)
                            {
                                int intValueIndex = 9 + j*4;
                                string strIntValue = "";
                                for (int k = 0; k < 4; k++)
                                {
                                    // Bytes are read from the highest offset down, so the stored
                                    // order is little-endian BCD. Bytes 0x45, 0x23, 0x01, 0x00 at
                                    // offsets 9 to 12 give "00012345", which becomes 12345 / 100 =
                                    // 123.45.
                                    strIntValue += item.DataBody[(intValueIndex + 4 - 1) - k].ToString("X2");
                                }

                                var dblVal = double.Parse(strIntValue) / (Math.Pow(10, 2));
                                item.Values.Add(dblVal);
                            }
                            else if (cmdType == 0x13)
                            {
                                // Type 0x13 holds four 3-byte values at offsets 9, 12, 15 and 18,
                                // each divided by 10^4. Then come fourteen 2-byte values from
                                // offset 21. Together they end at byte 49, the record length.
                                if (j <= 3)
                                {
                                    int intValueIndex = 9 + j*3;
                                    string strIntValue = "";
                                    for (int k = 0; k < 3; k++)
                                    {
                                        strIntValue += item.DataBody[(intValueIndex + 3 - 1) - k].ToString("X2");
                                    }

                                    var dblVal = double.Parse(strIntValue) / (Math.Pow(10, 4));
                                    item.Values.Add(dblVal);
                                }
                                else if (j > 3)
                                {
                                    // The 2-byte values start at 21 for j = 4. So j = 5 reads
                                    // offsets 23 and 24, and j = 17 reads offsets 47 and 48.
                                    int intValueIndex = 21 + ((j - 4)*2);
                                    string strIntValue = "";
                                    for (int k = 0; k < 2; k++)
                                    {
                                        strIntValue += item.DataBody[(intValueIndex + 2 - 1) - k].ToString("X2");
                                    }

                                    // The 2-byte values are scaled by position. Values with j 4 to
                                    // 7 are divided by 100, 8 to 11 by 1000, 12 to 14 by 100, and
                                    // 15 to 17 by 10. For example, "2205" at j 15 gives 220.5.
                                    if (j <= 7)
                                    {
                                        var dblVal = double.Parse(strIntValue) / (Math.Pow(10, 2));
                                        item.Values.Add(dblVal);
                                    }
                                    else if (j <= 11)
                                    {
                                        var dblVal = double.Parse(strIntValue) / (Math.Pow(10, 3));
                                        item.Values.Add(dblVal);
                                    }
                                    else if (j <= 14)
                                    {
                                        var dblVal = double.Parse(strIntValue) / (Math.Pow(10, 2));
                                        item.Values.Add(dblVal);
                                    }
                                    else if (j <= 17)
                                    {
                                        var dblVal = double.Parse(strIntValue) / (Math.Pow(10, 1));
                                        item.Values.Add(dblVal);
                                    }

                                }
                            }

                        }
                        catch (Exception)
                        {
                            throw;
                        } 

                    }

                    // If a reply holds two records with the same line number, the later record
                    // replaces the earlier one.
                    updatedItems[lineNo1] = item;
                }
                catch (Exception)
                {
                    // Any parse, index or date error in a record, including errors rethrown from
                    // the value loop, drops only that record. Decoding then continues with the
                    // next record.
                    continue;
                }
            }
            // Local time is used for register timestamps, while lastUpdateTime below uses UTC for
            // the staleness check in OnScan.
            DateTime dateTimeUpdate = DateTime.Now;
            if (updatedItems.TryGetValue(this.DeviceAddress.ToString("D4"), out var eliItems))
            {
                // Address 0 in the area for this record type is the timestamp register, so it
                // receives the record time as text.
                var rInfo = this.ListenReg.Values.FirstOrDefault(t =>t.AreaName== cmdType.ToString("X2") && t.Address == 0);
                if (rInfo != null)
                {
                    rInfo.StringValue = eliItems.TimeFlag.ToString();
                    rInfo.LastUpdateTime = dateTimeUpdate;
                    rInfo.State = RegState.Good;
                }
                // Registers with Address n receive Values[n - 1]. For example, Index 2 of type
                // 0x13 gets the second value, the A-phase power.
                var items = this.ListenReg.Where(t =>t.Value.AreaName== cmdType.ToString("X2") && t.Value.Address > 0).ToList();
                foreach (var elementInfo in items)
                {
                    elementInfo.Value.Double = eliItems.Values[elementInfo.Value.Address-1];
                    elementInfo.Value.LastUpdateTime = dateTimeUpdate;
                    elementInfo.Value.State = RegState.Good;
                }

                // Only a matched record postpones the staleness check in OnScan.
                this.lastUpdateTime = DateTime.UtcNow;
            }

            return true;
        }

        /// <summary>
        /// Runs one polling cycle. Stale registers are marked Bad first. While the link is
        /// connected, register positions are set once, and the owner then polls each record type in
        /// use. A non-owner only reports whether the owner's link is up.
        /// </summary>
        protected override bool OnScan()
        {
            // Marks every register Bad when no matching record has been decoded for twice
            // RespondTimeOut. With a timeout of 1000, that happens after 2000 ms.
            if ((DateTime.UtcNow - this.lastUpdateTime).TotalMilliseconds>(this.Comm.RespondTimeOut*2))
            {
                foreach (var elementInfo in this.ListenReg.Values)
                {
                    elementInfo.State = RegState.Bad;
                }
            }

            if (Comm.ConnectState == ConnectStates.Connected)
            {
                // Register positions are set up only while connected and only once. Names not
                // found in FuntionCode keep their old Address and AreaName and are never updated
                // by decoding.
                if (this.tags.Count == 0)
                {
                    List<DLT645DetectionItem> elementInfos = new List<DLT645DetectionItem>();
                    foreach (var regInfo in this.ListenReg)
                    {
                        if (this.FuntionCode.TryGetValue(regInfo.Key, out var item))
                        {
                            elementInfos.Add(item);
                            // These two assignments are what DataDecode filters on. The area name
                            // is the record type as two hex digits, for example "13".
                            regInfo.Value.Address = item.Index;
                            regInfo.Value.AreaName = item.CmdNum.ToString("X2");
                        }
                    }
                    // Grouping by CmdNum means each record type is requested once per scan,
                    // however many of its registers are listened.
                    this.tags = elementInfos.GroupBy(t => t.CmdNum).ToDictionary(t=>t.Key,t=>t.ToList());
                }
                if (this.Comm.Owner == this)
                {

                    foreach (var recordsInfo in this.tags)
                    {
                        // Types are polled in dictionary order, and the first failure ends the
                        // scan with false, so later types are not requested in that cycle.
                        bool bRet = this.PowerUpdate((byte)recordsInfo.Key,this.cmdInfo[recordsInfo.Key].Item1, this.cmdInfo[recordsInfo.Key].Item2);
                        if (!bRet)
                            return bRet;
                    }
                }
                else
                {
                    // A non-owner has no requests of its own to make, so it reports success as
                    // long as the shared link's owner is connected.
                    return Comm.Owner.ConnectState == ConnectStates.Connected;
                }

                return true;
            }

            // A disconnected link returns false without polling. The staleness check above still
            // runs.
            return false;
        }

        /// <summary>
        /// Reports success for any register without sending anything to the meter.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return true;
        }

        /// <summary>
        /// Builds register descriptions either from a semicolon-separated list of FuntionCode keys
        /// or, when the list is null or empty, from every key. Each RegInfo starts at address 0,
        /// and OnScan assigns the real position later. An annotation is attached only when
        /// RegAnnotations has none for that name.
        /// </summary>
        public override Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {
            if (!string.IsNullOrEmpty(regNameRange))
            {
                // Names that are not FuntionCode keys are skipped silently. A name repeated in the
                // list throws when it is added to the result a second time.
                var funNames = regNameRange.Split(';');
                Dictionary<string, RegInfo> result = new Dictionary<string, RegInfo>();
                foreach (var funName in funNames)
                {
                    if (this.FuntionCode.ContainsKey(funName))
                    {
                        // The group name here comes from cmdInfo for the entry's type. The branch
                        // that lists every key uses the entry's own GroupName instead.
                        var cmdType = this.cmdInfo[this.FuntionCode[funName].CmdNum];
                        RegInfo rInfo = new RegInfo(this, funName, RegArea.ValueArea, 0);
                        if (!RegAnnotations.TryGetValue(funName, out _))
                        {
                            rInfo.Comment = new RegAnnotation()
                            { Annotation = funName, ViewType = this.FuntionCode[funName].RegViewType, GroupName = cmdType.Item3, Variable = funName,Unit= this.FuntionCode[funName].Unit};
                        }
                        result.Add(rInfo.RegName, rInfo);

                    }
                }
                return result;
            }
            return FuntionCode.ToDictionary(t => t.Key, t =>
            {
                RegInfo rInfo = new RegInfo(this, t.Key, RegArea.ValueArea, 0);
                if (!RegAnnotations.TryGetValue(t.Key, out var _))
                {
                    rInfo.Comment = new RegAnnotation()
                    { Annotation = t.Key, ViewType = this.FuntionCode[t.Key].RegViewType, GroupName = this.FuntionCode[t.Key].GroupName, Variable = t.Key, Unit = this.FuntionCode[t.Key].Unit };
                }

                return rInfo;
            });
        }

        /// <summary>
        /// Returns null rather than reading; values arrive only through OnScan and DataDecode.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return null;
        }

        /// <summary>
        /// Returns null for every command; requests are built and sent in HandShark and PowerUpdate
        /// instead.
        /// </summary>
        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            return null;
        }


        public override void Dispose()
        {
            base.Dispose();
        }

        internal override Dictionary<string, RegInfo> GetRegistersByRangeName(string regNameRange)
        {
            return base.GetRegistersByRangeName(regNameRange);
        }
    }

    /// <summary>
    /// Holds one decoded record: its line number, record type, timestamp, raw bytes and scaled
    /// values.
    /// </summary>
    class IEC102Item
    {
        /// <summary>
        /// The line number is four hex digits, compared with DeviceAddress formatted as D4.
        /// </summary>
        public string LineNo { get; set; }
        public int CmdType { get; set; }
        public DateTime TimeFlag { get; set; }
        /// <summary>
        /// A copy of the record's bytes starting at its line number; decoding reads the timestamp
        /// and values from fixed offsets in it.
        /// </summary>
        public List<byte> DataBody { get; set; }
        /// <summary>
        /// Values are kept in field order, so position j becomes the register whose Index is j + 1.
        /// </summary>
        public List<double> Values { get; set; } = new List<double>();
    }
}
