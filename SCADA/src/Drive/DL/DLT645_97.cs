/*
 * Reads measured values from one electricity meter over a serial link by sending one request frame
 * per listened register and decoding each reply. OnBeforeScan picks the requested names that
 * appear in the FuntionCode table and puts them into ListenReg. OnScan then looks each one up in
 * that table and calls ReadPointValue. ReadPointValue builds the request with CreateCommand,
 * checks the reply's checksum, meter address and identifier, and then turns the data bytes into a
 * number. Both frame building and reply matching use MeterAddress, so it must hold a 12-digit
 * address before scanning. Writes and SendCmd return no result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SCADA.Attr;
using SCADA.Comm;

namespace SCADA.Drive.DL
{
    /// <summary>
    /// 实现国标DLT645-1997规范
    /// CreateTime：2021-0118 
    /// </summary>
    [DisplayName("DL/T645-1997")]
    [Company("国家电网")]
    [Description("此协议支持国符合网 DL/L645-1997 规约的电表")]
    [DefaultCommWay(typeof(SerialComm), BaudRate = 9600, DataBits = 8, Parity = System.IO.Ports.Parity.Even,
        StopBits = System.IO.Ports.StopBits.One)]
    public class DLT645_97 : BaseProtocol, IDLT645
    {
        /// <summary>
        /// 电表表计地址
        /// </summary>
        public string MeterAddress { get; set; }

        /// <summary>
        /// 功能码映射
        /// </summary>
        public Dictionary<string, DLT645DetectionItem> FuntionCode { get; } =
            new Dictionary<string, DLT645DetectionItem>()
            {
                {
                    "当前有功总电能", new DLT645DetectionItem()
                    {
                        ByteCount = 4, DecimalPlaces = 2, FunCode = "9010", OffSet = 0,
                        FunctionCode = new List<byte>() {0x90, 0x10}
                    }
                },
                {
                    "反向有功总电能", new DLT645DetectionItem()
                    {
                        ByteCount = 4, DecimalPlaces = 2, FunCode = "9020", OffSet = 0,
                        FunctionCode = new List<byte>() {0x90, 0x20}
                    }
                },
                {
                    "A相电压", new DLT645DetectionItem()
                    {
                        ByteCount = 2, DecimalPlaces = 0, FunCode = "B611", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x11}
                    }
                },
                {
                    "B相电压", new DLT645DetectionItem()
                    {
                        ByteCount = 2, DecimalPlaces = 0, FunCode = "B612", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x12}
                    }
                },
                {
                    "C相电压", new DLT645DetectionItem()
                    {
                        ByteCount = 2, DecimalPlaces = 0, FunCode = "B613", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x13}
                    }
                },
                {
                    "A相电流", new DLT645DetectionItem()
                    {
                        ByteCount = 2, DecimalPlaces = 2, FunCode = "B621", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x21}
                    }
                },
                {
                    "B相电流", new DLT645DetectionItem()
                    {
                        ByteCount = 2, DecimalPlaces = 2, FunCode = "B621", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x22}
                    }
                },
                {
                    "C相电流", new DLT645DetectionItem()
                    {
                        ByteCount = 2, DecimalPlaces = 2, FunCode = "B621", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x23}
                    }
                },
                {
                    "瞬时总有功功率", new DLT645DetectionItem()
                    {
                        ByteCount = 3, DecimalPlaces = 4, FunCode = "B630", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x30}
                    }
                },
                {
                    "瞬时A相有功功率", new DLT645DetectionItem()
                    {
                        ByteCount = 3, DecimalPlaces = 4, FunCode = "B631", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x31}
                    }
                },
                {
                    "瞬时B相有功功率", new DLT645DetectionItem()
                    {
                        ByteCount = 3, DecimalPlaces = 4, FunCode = "B632", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x32}
                    }
                },
                {
                    "瞬时C相有功功率", new DLT645DetectionItem()
                    {
                        ByteCount = 3, DecimalPlaces = 4, FunCode = "B633", OffSet = 0,
                        FunctionCode = new List<byte>() {0xB6, 0x33}
                    }
                },
            };

        /// <summary>
        /// 默认仅提供给工具类
        /// </summary>
        public DLT645_97()
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="address">从站地址</param>
        public DLT645_97(IComm comm, int address = 1) : base(null, address)
        {
            // The base constructor is given null for the channel, so the channel is assigned here
            // afterwards.
            Comm = comm;
            // TargetDevice takes the class name.
            TargetDevice = nameof(DLT645_97);
        }

        /// <summary>
        /// 字符串表号构造方法
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="address"></param>
        public DLT645_97(IComm comm, string address) : this(comm, 0)
        {
            //表号最大长度12
            MeterAddress = address.Length >= 12 ? address.Substring(0,12) : address.PadLeft(12, '0');
        }

        /// <summary>
        /// 遍历功能码,进行通讯
        /// </summary>
        /// <returns></returns>
        protected override bool OnScan()
        {
            //遍历,通讯
            foreach (var varReg in ListenReg)
            {
                //接收报文后运算,没有返回值,则通讯失败
                var val = ReadPointValue(FuntionCode[varReg.Key]);
                // A null comes from any failed read: no reply, a bad checksum, a wrong address or
                // identifier, or an exception. The scan stops at the first failure, so the
                // remaining registers keep their old values for this pass.
                if (val == null)
                    return false;
                //对应名称的参数,进行格式化后赋值
                varReg.Value.Double = val.Value;
            }

            // Reached only when every listened register was read and assigned.
            return true;
        }

        /// <summary>
        /// Returns the decoded value for one table item, or null when the reply is missing, fails a
        /// check or cannot be decoded.
        /// </summary>
        private double? ReadPointValue(DLT645DetectionItem detectionItem)
        {
            // Any exception, such as an index past the end of a short reply or a failed parse, is
            // caught below and turned into null.
            try
            {
                // The request frame is built from the item's two identifier bytes and
                // MeterAddress.
                List<byte> response = Comm.ReadBytes(CreateCommand(detectionItem.FunctionCode), new ResponseInfo(ResponseType.LengthAndUnknownLength)
                {
                    // 14 bytes are read first, as in the 2007 driver, so the length byte is among
                    // them even after four FE wake-up bytes.
                    Length = 14,
                    ComputeLengthFromData = data =>
                    {
                        // The first 0x68 marks the frame start, so any bytes before it (the FE
                        // bytes) are skipped by index.
                        var datums = data.ToList();
                        var idx = datums.IndexOf(0x68);
                        // Bytes needed beyond the 10 fixed header bytes: the length byte 9 bytes
                        // after the first 0x68, plus checksum and end byte, minus what was already
                        // read. Example: no preamble, length 4, 14 bytes read gives 4 + 2 - 4 = 2
                        // more.
                        return data[idx + 9] + 2 - (data.Length - 10 - idx);
                    }
                });
                // No reply within the channel's handling counts as a failed read.
                if (response == null) return null;
                // The checksum covers every byte from the first 0x68 up to the last two, so the frame
                // must end with checksum then end byte; a wrong sum drops the reply.
                if (ScadaExtersion.CheckSum(response.Take(response.Count - 2).SkipWhile(b => b != 0x68), 0, int.MaxValue) != response[response.Count - 2])
                {
                    //校验失败,报文丢弃返回空
                    Log.Error("645-97校验和错误,报文丢弃");
                    // Frames with a checksum mismatch are never decoded.
                    return null;
                }

                //读取表号
                var ziduan_idx = response.ToList().IndexOf(0x68);
                // The six address bytes after the first 0x68 arrive lowest byte first, so they are
                // read from the last to the first. Example: 01 00 00 00 00 00 gives
                // "000000000001", which matches a padded MeterAddress.
                var MeterAddressRecv = "";
                for (int i = 1; i < 7; i++)
                {
                    MeterAddressRecv += response[ziduan_idx + 7 - i].ToString("X2");
                }

                // The comparison is an exact string match against the uppercase hex text built
                // above.
                if (MeterAddressRecv != MeterAddress)
                {
                    Log.Error("645-97返回的表号不匹配,报文丢弃");
                    return null;
                }

                //需要拿到请求功能促变化数组，然后加 0x33,得到返回数组应该有的功能码
                var tmpCode = new List<byte>();
                // This repeats the transform in CreateCommand: add 0x33 to each byte, then
                // reverse. Example: 0x90,0x10 becomes 0xC3,0x43, then 0x43,0xC3.
                foreach (var code in detectionItem.FunctionCode)
                {
                    tmpCode.Add((byte)(code + 0x33));
                }

                tmpCode.Reverse();

                // The identifier sits 10 and 11 bytes past the first 0x68: one start byte, six
                // address bytes, the second 0x68, the control byte and the length byte.
                var Code = response.Skip(ziduan_idx + 10).Take(2).ToList();

                // Both identifier bytes must match, so a reply to a different item is dropped.
                for (int i = 0; i < 2; i++)
                {
                    if (Code[i] != tmpCode[i])
                    {
                        Log.Error("645-97功能码不匹配,报文丢弃");
                        return null;
                    }
                }

                //从这里开始截取数据项值
                var count = response[ziduan_idx + 9];
                // The value starts 12 bytes past the first 0x68 and uses the byte 9 past it as its
                // length; the length counts the 2 identifier bytes, hence count - 2.
                var dat = response.Skip(ziduan_idx + 12).Take(count - 2).ToList();

                // The value bytes arrive lowest byte first with 0x33 added, and are rebuilt
                // highest first as hex digits.
                var val = "";

                //注意，接收到的数据，要在上面减 0x33
                for (int i = 0; i < dat.Count; i++)
                {
                    // Example for a 4-byte item: received AB 89 67 45 minus 0x33 gives 78 56 34
                    // 12. Reading from index 3 down to 0 gives "12345678".
                    val += string.Format("{0:X2}", dat[detectionItem.ByteCount - i - 1] - 0x33);
                }

                //插入小数点
                val = val.Insert(val.Length - detectionItem.DecimalPlaces, ".");
                // Continuing the example, two decimal places give "123456.78". A voltage item with
                // 0 places gives "0220.", which parses to 220. Digits that are not decimal make
                // Parse throw, which the catch turns into null.
                return double.Parse(val);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the 14-byte read request: 0x68, six address bytes, 0x68, control byte, length
        /// byte, two identifier bytes, checksum and 0x16.
        /// </summary>
        private List<byte> CreateCommand(List<byte> functioncode)
        {
            var ret = new List<byte>() { 0x68 };

            // Takes MeterAddress two hex digits at a time from its end, so "000000000001" sends
            // 0x01 first. Substring counts from 12, so the address must be exactly 12 characters,
            // which the string constructor ensures.
            for (int i = 0; i < MeterAddress.Length; i += 2)
            {
                ret.Add(Convert.ToByte(MeterAddress.Substring(12 - i - 2, 2), 16));
            }

            // The second 0x68 closes the address field; the control byte lands at index 8 and the
            // length byte at index 9.
            ret.Add(0x68);
            ret.Add(0x11);
            ret.Add(0x04);
            // Each identifier byte gets 0x33 added and the byte order is reversed. The reply check
            // in ReadPointValue depends on this same transform.
            var tmpCode = new List<byte>();
            foreach (var code in functioncode)
            {
                tmpCode.Add((byte)(code + 0x33));
            }
            tmpCode.Reverse();

            // Index 8 and index 9 hold the two bytes added just above, so these assignments
            // replace them. The control byte becomes 0x01, and the length byte becomes the
            // identifier length, 2.
            ret[8] = 0x01;
            ret[9] = (byte)tmpCode.Count;

            ret.AddRange(tmpCode);

            // The checksum covers every byte so far, from the leading 0x68 through the identifier.
            var chksum = ScadaExtersion.CheckSum(ret, 0, int.MaxValue);
            ret.Add(chksum);
            ret.Add(0x16);
            return ret;
        }

        /// <summary>
        /// Registers only names found in FuntionCode, so the table lookup in OnScan finds every
        /// entry added here. Other names are not added by this method.
        /// </summary>
        public override bool OnBeforeScan(List<string> regNames)
        {
            base.OnBeforeScan(regNames);

            foreach (var regName in regNames)
            {
                if (FuntionCode.ContainsKey(regName))
                {
                    var regInfo = new RegInfo(this, regName, new RegArea() ,0)
                    {
                        Comment = new RegAnnotation
                            {Annotation = regName, ViewType = RegViewType.Double},
                    };
                    // The indexer overwrites an entry with the same name rather than throwing on
                    // it.
                    ListenReg[regName] = regInfo;
                }
            }

            // Returns true whether or not any name matched the table.
            return true;
        }

        public override Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {
            //如果存在名称别名,则返回别名标注的寄存器列表
            if (!string.IsNullOrEmpty(regNameRange))
            {
                // The range is a semicolon-separated list of table names; names not in the table
                // are skipped.
                var regNames = regNameRange.Split(';');
                var rets = new Dictionary<string, RegInfo>();
                foreach (var regName in regNames)
                {
                    if (FuntionCode.ContainsKey(regName))
                    {
                        var regInfo = new RegInfo(this, regName, new RegArea(), 0); 
                        regInfo.Comment = new RegAnnotation { Annotation = regName };

                        // Add throws if the list repeats a name.
                        rets.Add(regInfo.RegName, regInfo);
                    }
                }

                // Only the filtered case returns here. With a null or empty range, the whole table
                // is mapped below with RegArea.ValueArea and each item's view type and group name.
                return rets;
            }

            //如果没有启用标注表,则返回通信地址变量对照表
            return FuntionCode.ToDictionary((t) => t.Key, (t) => new RegInfo(this, t.Key, RegArea.ValueArea, 0)
            {
                Comment = new RegAnnotation
                    {ViewType = t.Value.RegViewType, Annotation = t.Key, GroupName = t.Value.GroupName},
            });
        }

        /// <summary>
        /// Delegates entirely to the base implementation.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            return base.ReadNReg(regName, length);
        }

        /// <summary>
        /// No write request is sent; false is returned through the conversion to
        /// ExecuteResult&lt;bool&gt;.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(String regName, params int[] @params)
        {
            //可在此方法实现对应的私有写方法
            return false;
        }

        /// <summary>
        /// This overload returns null for any range.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regNameRange)
        {
            return null;
        }

        /// <summary>
        /// Reads go through OnScan and Comm.ReadBytes, so this returns null and sends nothing.
        /// </summary>
        protected override BaseMessage SendCmd(BaseCmd cmd)
        {
            return null;
        }
    }
}
