/*
 * Polls DL/T645-2007 meters point by point over a request/reply connection, by default 9600 baud,
 * 8 data bits, even parity, one stop bit. FuntionCode maps each point name to a four-byte data
 * identifier plus the size and decimal position of its value. OnBeforeScan puts requested names
 * found there into ListenReg, and OnScan reads them in turn. CreateCommand builds a read frame
 * addressed to MeterAddress and Comm.ReadBytes fetches the reply. ReadPointValue checks the
 * reply's address, identifier and checksum, then turns its BCD payload into a double. MeterAddress
 * must hold a 12-digit address, which only the string constructor sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using SCADA.Comm;
using SerialPortStream = System.IO.Ports.SerialPort;


namespace SCADA.Drive.DL
{
    [DisplayName("DL/T645-2007")]
    [Attr.Company("国家电网")]
    [Description("此协议支持国符合网 DL/L645-2007 规约的电表")]
    [Attr.DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = System.IO.Ports.Parity.Even, StopBits = System.IO.Ports.StopBits.One)]
    public class DLT645 : BaseProtocol, Drive.IDLT645
    {
        /// <summary>
        /// Twelve hex digits, most significant pair first; replies are matched against it as
        /// uppercase hex, and CreateCommand sends its pairs in reverse order.
        /// </summary>
        public string MeterAddress { get; set; }


        /// <summary>
        /// Known points keyed by register name. FunctionCode holds the data identifier most
        /// significant byte first, as FunCode writes it; it is offset by 0x33 and reversed only
        /// when a frame is built or checked. ByteCount is the number of BCD value bytes and
        /// DecimalPlaces the digits after the point, so A相电压 with 2 bytes and 1 place turns the
        /// digits 2205 into 220.5.
        /// </summary>
        public Dictionary<string, DLT645DetectionItem> FuntionCode { get; } = new Dictionary<string, DLT645DetectionItem>()
        {
            #region 正向有功总电能
            {
                "当前组合有功总电能",
                new DLT645DetectionItem()
                {
                    ByteCount = 4,
                    DecimalPlaces = 2,
                    FunctionCode = new List<byte>() { 0, 0, 0, 0 },
                    Unit = "kWH"
                }
            },
            #endregion

            #region  A相电压

            {
                "A相电压",
                new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 1,
                    FunCode = "02-01-01-00",
                    //0x02, 0x01, 0x01, 0x0
                    FunctionCode = new List<byte>() { 2, 1, 1, 0 },
                    Unit = "V"
                }
            },
            #endregion

            #region  B相电压

            {
                "B相电压",
                new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 1,
                    FunCode = "02-01-02-00",
                    //0x02, 0x01, 0x02, 0x00
                    FunctionCode = new List<byte>() { 2, 1, 2, 0 },
                    Unit = "V"
                }
            },
            #endregion

            #region  C相电压
            {
                "C相电压",
                new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 1,
                    FunCode = "02-01-03-00",
                    //0x02, 0x01, 0x03, 0x00
                    FunctionCode = new List<byte>() { 2, 1, 3, 0 },
                    Unit = "V"
                }
            },
            #endregion

            #region  A相电流
            {
                "A相电流", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 3,
                    FunCode = "02-02-01-00",
                    //0x02, 0x02, 0x01, 0x00
                    FunctionCode = new List<byte>() { 2, 2, 1, 0 },
                    Unit = "A",

                }
            },
            #endregion

            #region  B相电流
            {
                "B相电流", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 3,
                    FunCode = "02-02-02-00",
                    //0x02, 0x02, 0x02, 0x00
                    FunctionCode = new List<byte>() { 2, 2, 2, 0 },
                    Unit = "A",

                }
            },
            #endregion


            #region  C相电流
            {
                "C相电流", new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 3,
                    FunCode = "02-02-03-00",
                    //0x02, 0x02, 0x03, 0x00
                    FunctionCode = new List<byte>() { 2, 2, 3, 0 },
                    Unit = "A",

                }
            },
            #endregion

            #region  瞬时总有功功率
            {
                "瞬时总有功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-03-00-00",
                    //0x02,0x03,0x00,0x00
                    FunctionCode = new List<byte>() { 2, 3, 0, 0 },
                    Unit = "kW",

                }
            },
            #endregion

            #region  瞬时A相有功功率
            {
                "瞬时A相有功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-03-01-00",
                    //0x02,0x03,0x01,0x00
                    FunctionCode = new List<byte>() { 2, 3, 1, 0 },
                    Unit = "kW",

                }
            },
            #endregion

            #region  瞬时B相有功功率
            {
                "瞬时B相有功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-03-02-00",
                    //0x02,0x03,0x02,0x00
                    FunctionCode = new List<byte>() { 2, 3, 2, 0 },
                    Unit = "kW",

                }
            },
            #endregion

            #region  瞬时C相有功功率
            {
                "瞬时C相有功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-03-03-00",
                    //0x02,0x03,0x03,0x00
                    FunctionCode = new List<byte>() { 2, 3, 3, 0 },
                    Unit = "kW",

                }
            },
            #endregion

            #region  瞬时总视在功率
            {
                "瞬时总视在功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-05-00-00",
                    //0x02,0x05,0x00,0x00
                    FunctionCode = new List<byte>() { 2, 5, 0, 0 },
                    Unit = "kVA",

                }
            },
            #endregion

            #region  A相视在功率
            {
                "A相视在功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-05-01-00",
                    //0x02,0x05,0x01,0x00
                    FunctionCode = new List<byte>() { 2, 5, 1, 0 },
                    Unit = "kVA",

                }
            },
            #endregion

            #region  B相视在功率
            {
                "B相视在功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-05-02-00",
                    //0x02,0x05,0x02,0x00
                    FunctionCode = new List<byte>() { 2, 5, 2, 0 },
                    Unit = "kVA",
                }
            },
            #endregion

            #region  C相视在功率
            {
                "C相视在功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    DecimalPlaces = 4,
                    FunCode = "02-05-03-00",
                    //0x02,0x05,0x03,0x00
                    FunctionCode = new List<byte>() { 2, 5, 3, 0 },
                    Unit = "kVA",

                }
            },
            #endregion

            #region  总功率因数
            {
                "总功率因数", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 3,
                    FunCode = "02-06-00-00",
                    //0x02,0x06,0x00,0x00
                    FunctionCode = new List<byte>() { 2, 6, 0, 0 }
                }
            },
            #endregion

            #region  A相功率因素
            {
                "A相功率因素", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 3,
                    FunCode = "02-06-01-00",
                    //0x02,0x06,0x01,0x00
                    FunctionCode = new List<byte>() { 2, 6, 1, 0 }
                }
            },
            #endregion

            #region  B相功率因素
            {
                "B相功率因素", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 3,
                    FunCode = "02-06-02-00",
                    //0x02,0x06,0x02,0x00
                    FunctionCode = new List<byte>() { 2, 6, 2, 0 }
                }
            },
            #endregion

            #region  C相功率因素
            {
                "C相功率因素", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 3,
                    FunCode = "02-06-03-00",
                    //0x02,0x06,0x03,0x00
                    FunctionCode = new List<byte>() { 2, 6, 3, 0 }
                }
            },
            #endregion


            #region 正向有功总电量
            {
                "正向有功总电量",
                new DLT645DetectionItem()
                {
                    GroupName = "总电量",
                    ByteCount = 4,
                    DecimalPlaces = 2,
                    FunCode = "00-01-00-00",
                    FunctionCode = new List<byte>() { 0x00, 0x01, 0x00, 0x00 },
                    Unit = "kWH",
                }
            },
            #endregion

            #region 反向有功总电量
            {
                "反向有功总电量",
                new DLT645DetectionItem()
                {
                    GroupName = "总电量",
                    ByteCount = 4,
                    DecimalPlaces = 2,
                    FunCode = "00-02-00-00",
                    FunctionCode = new List<byte>() { 0x00, 0x02, 0x00, 0x00 },
                    Unit = "kWH",
                }
            },
            #endregion


            #region  A相相角
            {
                "A相相角",
                new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 1,
                    FunCode = "02-07-01-00",
                    FunctionCode = new List<byte>() { 2, 7, 1, 0 },
                }
            },
            #endregion

            #region  B相相角
            {
                "B相相角",
                new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 1,
                    FunCode = "02-07-02-00",
                    FunctionCode = new List<byte>() { 2, 7, 2, 0 }
                }
            },
            #endregion

            #region  C相相角
            {
                "C相相角",
                new DLT645DetectionItem()
                {
                    GroupName = "瞬时值",
                    ByteCount = 2,
                    DecimalPlaces = 1,
                    FunCode = "02-07-03-00",
                    FunctionCode = new List<byte>() { 2, 7, 3, 0 }
                }
            },
            #endregion

            #region  瞬时总无功功率
            {
                "瞬时总无功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "02-04-00-00",
                    DecimalPlaces = 4,
                    FunctionCode = new List<byte>() { 2, 4, 0, 0 },
                    Unit = "kvar",

                }
            },
            #endregion

            #region  A相无功功率
            {
                "A相无功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "02-04-01-00",
                    DecimalPlaces = 4,
                    FunctionCode = new List<byte>() { 2, 4, 1, 0 },
                    Unit = "kvar",

                }
            },
            #endregion

            #region  B相无功功率
            {
                "B相无功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "02-04-02-00",
                    DecimalPlaces = 4,
                    FunctionCode = new List<byte>() { 2, 4, 2, 0 },
                    Unit = "kvar",

                }
            },
            #endregion

            #region  C相无功功率
            {
                "C相无功功率", new DLT645DetectionItem
                {
                    GroupName = "瞬时值",
                    ByteCount = 3,
                    FunCode = "02-04-03-00",
                    DecimalPlaces = 4,
                    FunctionCode = new List<byte>() { 2, 4, 3, 0 },
                    Unit = "kvar",

                }
            },
            #endregion

            #region 频率
            {
                "频率",
                new DLT645DetectionItem
                {
                    ByteCount = 2,
                    DecimalPlaces = 2,
                    FunCode = "02-80-00-02",
                    FunctionCode = new List<byte>() { 2, 128, 0, 2 },
                    Unit = "HZ",

                }
            },
            #endregion

            #region 组合无功1总电能
            {
                "组合无功1总电能",
                new DLT645DetectionItem()
                {
                    GroupName = "总电量",
                    ByteCount = 4,
                    FunCode = "00-03-00-00",
                    DecimalPlaces = 2,
                    FunctionCode = new List<byte>() { 0, 3, 0, 0 },
                }
            },
            #endregion


        };

        #region 构造函数

        /// <summary>
        /// Leaves Comm and MeterAddress unset.
        /// </summary>
        public DLT645() : base()
        {
        }

        /// <summary>
        /// Passes no connection to the base constructor and assigns Comm afterwards; MeterAddress
        /// stays null, so CreateCommand cannot build a frame until it is set.
        /// </summary>
        public DLT645(IComm comm, int address = 1) : base(null, address)
        {
            Comm = comm;
            TargetDevice = "DLT645";
        }

        /// <summary>
        /// Normalises the address to exactly 12 characters: longer text is cut to its first 12 and
        /// shorter text is padded with leading zeros, so "1234" becomes "000000001234". The base
        /// address is 0.
        /// </summary>
        public DLT645(IComm comm, string address) : this(comm, 0)
        {
            if (address.Length >= 12)
            {
                MeterAddress = address.Substring(0, 12);
            }
            else
            {
                MeterAddress = address.PadLeft(12, '0');
            }
        }
        #endregion

        #region 暴露给外部的方法
        /// <summary>
        /// Reads every listened point in turn and stores the value as a double. The first point
        /// that yields no value ends the scan with false, leaving the points already read updated
        /// and the rest unchanged. The FuntionCode indexer throws for a name it does not contain,
        /// and the entries OnBeforeScan adds here are all known names.
        /// </summary>
        protected override bool OnScan()
        {
            foreach (var reg in ListenReg)
            {
                var value = ReadPointValue(FuntionCode[reg.Key]);
                if (value == null)
                {
                    return false;
                }

                reg.Value.Double = value.Value;
            }

            return true;
        }

        /// <summary>
        /// Sends one read request and validates the reply before decoding it. Offsets count from
        /// the first 0x68 byte (initIndex), so bytes before it are skipped. From there, +1 to +6
        /// hold the meter address low byte first, +8 the control code and +9 the length L. Next
        /// come the four coded identifier bytes, L - 4 value bytes, the checksum and the end byte.
        /// Any failure, including an exception, gives null.
        /// </summary>
        private double? ReadPointValue(DLT645DetectionItem detectionItem)
        {
            try
            {
                var message = Comm.ReadBytes(CreateCommand(detectionItem.FunctionCode),
                    new ResponseInfo(ResponseType.LengthAndUnknownLength)
                    {
                        Length = 14,
                        ComputeLengthFromData = (data =>
                        {
                            // Returns how many bytes are still missing: a frame is initIndex + 12
                            // + L bytes long, so with four bytes before the head, L = 6 and 14
                            // bytes held it returns 4 + 12 + 6 - 14 = 8.
                            var dataList = data.ToList();
                            var initIndex = dataList.IndexOf(0x68);
                            return data[initIndex + 9] + 2 - (data.Length - 10 - initIndex);
                        })
                    });
                // Without a reply the point has no value.
                if (message == null)
                {
                    return null;
                }

                var initIndex = message.ToList().IndexOf(0x68);
                var fun = message[initIndex + 8];
                var data = message.Skip(initIndex + 8).Take(1);

                // L counts the four identifier bytes plus the value bytes, which is why four are
                // subtracted when taking the values.
                var dataLen = message[initIndex + 9];
                var dataList = message.Skip(initIndex + 14).Take(dataLen - 4).ToList();


                // Rebuilds the address from +6 down to +1 as uppercase hex pairs so it reads like
                // MeterAddress; a reply carrying any other address is discarded.
                var tableAddress = "";
                for (int i = 1; i < 7; i++)
                {
                    tableAddress += message[initIndex + 7 - i].ToString("X2");
                }

                if (tableAddress != this.MeterAddress)
                {
                    Log.Error("645返回的表号不匹配,报文丢弃");
                    return null;
                }
                #region 检测报文中功能码是否对应

                // The expected identifier is coded as in CreateCommand, each byte plus 0x33 and
                // least significant first; for A相电压 {2, 1, 1, 0} this gives 33 34 34 35.
                var func = new List<byte>();
                foreach (var t in detectionItem.FunctionCode)
                {
                    func.Add((byte)(t + 0x33));
                }

                func.Reverse();

                var messageFuncCode = message.Skip(initIndex + 10).Take(4).ToList();
                for (int i = 0; i < 4; i++)
                {

                    if (messageFuncCode[i] != func[i])
                    {
                        Log.Error($"645功能码不匹配,报文丢弃");
                        return null;
                    }
                }

                #endregion 
                // The sum covers every byte from the head byte to the checksum; wake-up bytes
                // before the head are left out.
                if (ScadaExtersion.CheckSum(message.Take(message.Count - 2), initIndex, int.MaxValue) != message[message.Count - 2])
                {
                    Log.Error("645校验和错误,报文丢弃");
                    return null;
                }
                // Each value byte minus 0x33 is printed as two hex digits, last byte first, so BCD
                // digits come out most significant first. The index runs down from ByteCount - 1,
                // so the reply is expected to carry ByteCount value bytes. Example for A相电流 (3
                // bytes, 3 places): bytes 56 45 33 become 23 12 00, read as 001223, then 001.223,
                // which parses as 1.223.
                string resultStr = "";
                for (int i = 0; i < dataList.Count; i++)
                {
                    resultStr += $"{dataList[detectionItem.ByteCount - i - 1] - 0x33:X2}";
                }
                // The point is placed DecimalPlaces digits from the right.
                resultStr = resultStr.Insert(resultStr.Length - detectionItem.DecimalPlaces, ".");

                // A digit from A to F left after the subtraction makes double.Parse throw, and the
                // catch below turns that into null.
                return double.Parse(resultStr);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds a read frame from 0x68, the six address bytes, a second 0x68, control code 0x11
        /// and length 4. The coded identifier, the checksum of all preceding bytes and end byte
        /// 0x16 follow. For address 000000001234 and A相电压 it yields 68 34 12 00 00 00 00 68 11 04
        /// 33 34 34 35, then the checksum and 16.
        /// </summary>
        List<byte> CreateCommand(List<byte> functioncode)
        {
            var order = new List<byte>();
            order.Add(0x68);
            for (int i = 0; i < MeterAddress.Length; i += 2)
            {
                // Substring counts back from a fixed 12, so MeterAddress must be exactly 12 hex
                // digits; i = 0 takes characters 10 and 11, the lowest byte.
                order.Add(Convert.ToByte(MeterAddress.Substring(12 - i - 2, 2), 16));
            }

            order.Add(0x68);
            order.Add(0x11);
            order.Add(0x04);

            var func = new List<byte>();
            foreach (var t in functioncode)
            {
                func.Add((byte)(t + 0x33));
            }

            func.Reverse();
            order.AddRange(func);

            // The sum starts at index 0 because this frame has no bytes before the head.
            var summing = ScadaExtersion.CheckSum(order, 0, int.MaxValue);


            order.Add(summing);
            order.Add(0x16);
            return order;
        }
        #endregion

        #region 父类方法
        /// <summary>
        /// Adds listening entries only for names that FuntionCode knows, replacing any existing
        /// entry of the same name; other names are left to the base class. Always returns true.
        /// </summary>
        public override bool OnBeforeScan(List<string> regNames)
        {
            base.OnBeforeScan(regNames);
            foreach (var regName in regNames)
            {
                if (FuntionCode.ContainsKey(regName))
                {
                    // The RegArea is blank; OnScan finds the point by name through FuntionCode,
                    // and the Double view type matches the value it stores.
                    var reg = new RegInfo(this, regName, new RegArea(), 0)
                    {
                        Comment = new RegAnnotation()
                        {
                            Annotation = regName,
                            ViewType = Drive.RegViewType.Double
                        }
                    };

                    ListenReg[regName] = reg;
                }
            }

            return true;
        }

        /// <summary>
        /// With a semicolon-separated list, returns entries for the names FuntionCode knows and
        /// skips the rest; a name listed twice makes Add throw. With a null or empty list it
        /// returns every point, using RegArea.ValueArea. In both cases a default annotation with
        /// group and unit is set only when RegAnnotations has no entry for the name.
        /// </summary>
        public override Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {
            if (!string.IsNullOrEmpty(regNameRange))
            {
                var regNames = regNameRange.Split(';');
                var result = new Dictionary<string, RegInfo>();
                foreach (var regName in regNames)
                {
                    if (FuntionCode.TryGetValue(regName, out var detectionItem))
                    {
                        var reg = new RegInfo(this, regName, new RegArea(), 0);
                        if (!RegAnnotations.TryGetValue(regName, out var annotation))
                        {
                            reg.Comment = new RegAnnotation()
                            {
                                ViewType = Drive.RegViewType.Double,
                                Annotation = regName,
                                GroupName = detectionItem.GroupName,
                                Unit = detectionItem.Unit
                            };
                        }

                        result.Add(reg.RegName, reg);
                    }
                }
                return result;
            }
            return FuntionCode.ToDictionary(t => t.Key, t =>
            {
                RegInfo reg = new RegInfo(this, t.Key, RegArea.ValueArea, 0);
                if (!RegAnnotations.TryGetValue(t.Key, out var annotation))
                {
                    reg.Comment = new RegAnnotation()
                    {
                        ViewType = Drive.RegViewType.Double,
                        Annotation = t.Key,
                        GroupName = t.Value.GroupName,
                        Unit = t.Value.Unit
                    };
                }

                return reg;
            }
            );
        }

        /// <summary>
        /// Passes straight to the base implementation.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            return base.ReadNReg(regName, length);
        }
        /// <summary>
        /// Writing is not supported; the call always reports failure.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return false;
        }
        /// <summary>
        /// Range reads are not supported and return null; values come only from OnScan.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return null;
        }
        /// <summary>
        /// No command object is ever sent; requests are built by CreateCommand instead.
        /// </summary>
        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            return null;
        }

        #endregion
    }

    /// <summary>
    /// One readable point: the data identifier to request and how to turn the reply into a number.
    /// </summary>
    public class DLT645DetectionItem : BaseNotifyPropertyChanged
    {
        /// <summary>
        /// Copied into the register annotation by GetRegisters.
        /// </summary>
        [DisplayName("分组")]
        public string GroupName { get; set; } = "默认组";

        /// <summary>
        /// Number of value bytes in the reply; ReadPointValue indexes from ByteCount - 1 down to 0.
        /// </summary>
        [DisplayName("字节数量")]
        public int ByteCount { get; set; }

        /// <summary>
        /// Digits to the right of the inserted decimal point; 2 turns 001234 into 0012.34, which
        /// parses as 12.34.
        /// </summary>
        [DisplayName("小数点位置")]
        public int DecimalPlaces { get; set; }


        /// <summary>
        /// Data identifier, most significant byte first; coded with +0x33 and reversed only on the
        /// wire.
        /// </summary>
        [DisplayName("小数点位置")]
        public List<byte> FunctionCode { get; set; }

        /// <summary>
        /// The same identifier written as text, with its bytes separated by dashes.
        /// </summary>
        [DisplayName("功能码")]
        public string FunCode { get; set; }


        [DisplayName("偏移量")]
        public int OffSet { get; set; }

        [DisplayName("功能码")]
        public int CmdNum { get; set; }

        public int Index { get; set; }
        /// <summary>
        /// Copied into the register annotation by GetRegisters.
        /// </summary>
        public string Unit { get; set; }

        public Drive.RegViewType RegViewType { get; set; } = Drive.RegViewType.Double;
    }
}
