using SCADA.DataDictionary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace SCADA.Drive
{
    /// <summary>
    /// 适配器返回的信息类
    /// </summary>
    public class RegInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// 类型
        /// </summary>
        private RegKind _RegKind;
        /// <summary>
        /// 父寄存器
        /// </summary>
        private RegInfo _parentReg = null;
        /// <summary>
        /// 寄存器状态
        /// </summary>
        private RegState _State = RegState.Good;
        /// <summary>
        /// 历史值
        /// </summary>
        private ObservableCollection<RegHistoryValue> _HistoryValues;
        /// <summary>
        /// This is the LastValueChangeTime for which _readingWithoutUnit was last built. MinValue
        /// means no text has been built yet.
        /// </summary>
        DateTime lastStringValueUpdatetime = DateTime.MinValue;
        /// <summary>
        /// 标签
        /// </summary>
        private string _TagName;
        /// <summary>
        /// 数据解析
        /// </summary>
        private RegAnnotation _Comment;
        private byte[] _OriginalBytes;
        /// <summary>
        /// 整数值
        /// </summary>
        private int? _Value;
        private short _short;
        private ushort? _UShort;
        private bool? isModbus;
        private uint? _UInt32;
        private long _Int64;
        private ulong? _UInt64;
        /// <summary>
        /// 浮点
        /// </summary>
        private float? _float;
        private double? _double;
        private DateTime _LastValueChangeTime;
        /// <summary>
        /// 数据时间
        /// </summary>
        private DateTime _LastUpdateTime;


        /// <summary>
        /// 字符串
        /// </summary>
        private string _ascII;
        /// <summary>
        /// 字符串值
        /// </summary>
        private string _StringValue;
        /// <summary>
        /// 更新速率
        /// </summary>
        private int _UpdateRate;
        private string _readingWithoutUnit;
        private int _UpdateCount;
        private int _UpdateInterval;

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (propertyName == "Value")
                {
                    // Exceptions from these two handlers are printed and swallowed so
                    // PropertyChanged is still raised. Exceptions from PropertyChanged handlers
                    // propagate to the caller.
                    RegValueChanged?.Invoke(this, new RegValueChangedEventArgs() {NewValue = Value,OldValue=OldValue });
                }
                else if (propertyName == "Reading")
                {
                    RegReadValueChanged?.Invoke(this, new RegReadValueChangedEventArgs() { NewValue = Reading, OldValue = OldReading });
                }
            }
            catch (Exception ex)
            {

                ScadaExtersion.Print(ex);
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event EventHandler<RegValueChangedEventArgs> RegValueChanged;
        public event EventHandler<RegReadValueChangedEventArgs> RegReadValueChanged;
        /// <summary>
        /// 寄存器状态
        /// </summary>
        public RegState State
        {
            get => _State; set
            {
                if (value != _State)
                {
                    _State = value;
                    OnPropertyChanged(nameof(State));
                }
            }
        }
        /// <summary>
        /// 类型
        /// </summary>
        public RegKind RegKind { get => _RegKind; set { if (value != _RegKind) { _RegKind = value; OnPropertyChanged(nameof(RegKind)); } } }

        public event EventHandler<CustomerEventTriggerEventArgs> CustomerEventTrigger;

        public RegInfo()
        {

        }
        ~RegInfo()
        {

        }
        /// <summary>
        /// 变量区域名称
        /// </summary>
        public string AreaName { get; set; }
        /// <summary>
        /// 寄存器地址
        /// </summary>
        public int Address { get; set; }
        /// <summary>
        /// 父寄存器
        /// </summary>
        public RegInfo ParentReg { get => _parentReg ?? this; set => _parentReg = value; }
        /// <summary>
        /// 历史值
        /// </summary>
        public ObservableCollection<RegHistoryValue> HistoryValues => _HistoryValues ?? (_HistoryValues = new System.Collections.ObjectModel.ObservableCollection<RegHistoryValue>());
        /// <summary>
        /// 变量名称
        /// </summary>
        public string RegName { get => _TagName; set { if (value != _TagName) { _TagName = value; OnPropertyChanged(nameof(RegName)); } } }        /// <summary>
        /// 数据解析
        /// </summary>
        public RegAnnotation Comment
        {
            get => _Comment;
            set
            {
                // The handler is moved from the old annotation to the new one, so only the current
                // annotation can refresh this register.
                if (value != _Comment)
                {
                    if (_Comment != null)
                    {
                        _Comment.PropertyChanged -= CommentPropertyChanged;
                    }

                    _Comment = value;
                    if (_Comment != null)
                    {
                        _Comment.PropertyChanged += CommentPropertyChanged;
                    }
                    OnPropertyChanged(nameof(Comment));
                }
            }
        }
        private void CommentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            OnPropertyChanged(nameof(ScaleValue));
            OnPropertyChanged(nameof(Reading));
            // The cached text is recomputed here only when LastValueChangeTime differs from the
            // stamp of the cached text.
            UpdateReadingWithoutUnitValue();
        }
        public int? OldValue { get; set; }
        public double? OldScaleValue { get; set; }
        public object OldReading { get; set; }
        public byte[] OriginalBytes
        {
            get
            {
                if (_OriginalBytes == null)
                {
                    if (RegArea != null)
                    {
                        if (Value.HasValue)
                        {
                            // The RegDataType value is taken as a bit count. For example, 16
                            // copies the two low bytes of Value. The result is cached until the
                            // Value setter clears it.
                            int num = (int)this.RegArea.RegDataType / 8;
                            byte[] addBytes = new byte[num];
                            System.Array.Copy(BitConverter.GetBytes(Value.Value), addBytes, num);
                            _OriginalBytes = addBytes;
                        }
                    }
                }
                return _OriginalBytes;
            }
        }
        /// <summary>
        /// 整数值
        /// </summary>
        public int? Value
        {
            get
            {
                // In simulation a register that was never written reads as 0 instead of null.
                if (Protocol?.Simulated ?? false)
                {
                    return _Value ?? 0;
                }
                return _Value;
            }
            set
            {
                // OldValue and OldScaleValue must be captured before _Value changes so that
                // ScaleValue still reflects the old raw value. RegValueChanged reads OldValue when
                // the Value notification is raised.
                if (value != _Value)
                {
                    OldValue = _Value;
                    OldScaleValue = ScaleValue;
                    _Value = value;

                    _OriginalBytes = null;
                    OnPropertyChanged(nameof(Value));
                    OnPropertyChanged(nameof(OldValue));
                    OnPropertyChanged(nameof(ASCII));
                    OnPropertyChanged(nameof(BCDCode));
                    if (Comment?.ViewType == RegViewType.Default ||
                        Comment?.ViewType == RegViewType.BCD ||
                        Comment?.ViewType == RegViewType.Boolean)
                    {
                        // The change time is copied from LastUpdateTime as it stands at this
                        // moment. Set LastUpdateTime first to stamp this change.
                        LastValueChangeTime = LastUpdateTime;
                        OldReading = this.OldScaleValue;
                        OnPropertyChanged(nameof(ScaleValue));
                        OnPropertyChanged(nameof(Reading));
                        UpdateCount++;
                    }

                    // No entry is added when there was no previous scaled value. This happens when
                    // the old Value was null and RegKind is neither Memnory nor Const.
                    if (OldScaleValue != null)
                    {
                        try
                        {
                            // The collection is not thread-safe. Setters that add history
                            // serialize on this lock.
                            lock (HistoryValues)
                            {
                                HistoryValues.Add(new RegHistoryValue()
                                {
                                    TimeStamp = LastValueChangeTime,
                                    OldValue = this.OldValue,
                                    NewValue = _Value
                                });
                                // Only the 10 newest changes are kept, and the oldest is dropped
                                // first.
                                if (HistoryValues.Count > 10)
                                {
                                    HistoryValues.RemoveAt(0);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError($"{RegName}:{ex}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// BCD码化的整数值
        /// </summary>
        public string BCDCode => Value == null ? null : Value.Value.ToString("X");
        /// <summary>
        /// 双字节
        /// </summary>
        public short Short
        {
            get => _short;
            set
            {
                if (value != _short)
                {
                    short newValue;
                    //双字节需要把byte[]的16进制转换成有符号
                    var oldText = ReadingWithoutUnit;

                    OldScaleValue = this.ScaleValue;
                    var bytes = BitConverter.GetBytes(value);
                    if (Comment?.ViewType == RegViewType.Short || Comment?.ViewType == RegViewType.UShort)
                    {
                        if (Comment.ByteSequence != 0)
                        {
                            // The two bytes are swapped only when ByteSequence is non-zero and
                            // equals the area's TowByteSeq.
                            if (Comment.ByteSequence == (int?)this.RegArea?.TowByteSeq)
                            {
                                bytes = TagExtersion.TowByteSwap(bytes, (int)this.RegArea.AddressWidth / 8);
                                newValue = BitConverter.ToInt16(bytes, 0);
                            }
                            else
                            {
                                newValue = value;
                            }
                        }
                        else
                        {
                            newValue = value;
                        }
                    }
                    else
                    {
                        newValue = value;
                    }


                    // The comparison uses the value after the swap, so a raw value that swaps to
                    // the stored value raises no notification.
                    if (newValue != _short)
                    {
                        _short = newValue;
                        // _UShort holds the same bits read as unsigned, e.g. -1 gives 65535.
                        _UShort = BitConverter.ToUInt16(BitConverter.GetBytes(_short), 0);
                        OnPropertyChanged(nameof(Short));
                        OnPropertyChanged(nameof(UShort));
                        if (Comment?.ViewType == RegViewType.Short || Comment?.ViewType == RegViewType.UShort)
                        {
                            OldReading = oldText;
                            OnPropertyChanged(nameof(ScaleValue));
                            OnPropertyChanged(nameof(Reading));
                            UpdateCount++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This reinterprets Short's bits as unsigned, e.g. -2 gives 65534.
        /// </summary>
        public ushort UShort => BitConverter.ToUInt16(BitConverter.GetBytes(this.Short), 0);

        internal bool IsModbus
        {
            get
            {
                // Cached on first use, so assigning Protocol later does not change the result. A
                // null Protocol is cached as false.
                if (isModbus == null)
                {
                    var type = Protocol?.GetType();
                    isModbus = type == typeof(Modbus.ModbusTcp) || type == typeof(Modbus.ModbusRtu) || type == typeof(Modbus.ModbusASCII);
                }
                return isModbus.Value;
            }
        }
        private int _Int32 { get; set; }
        public int Int32
        {
            get => _Int32;
            set
            {
                if (value != _Int32)
                {

                    int newValue;
                    var newBytes = BitConverter.GetBytes(value);
                    if (Comment?.ViewType == RegViewType.Int32 ||
                        Comment?.ViewType == RegViewType.UInt32 ||
                        Comment?.ViewType == RegViewType.Float)
                    {
                        if (Comment.ByteSequence != 0)
                        {
                            // The swap happens only when ByteSequence is non-zero, differs from
                            // the area's FourByteSeq, and the protocol is Modbus.
                            if (Comment.ByteSequence != (int?)this.RegArea?.FourByteSeq && IsModbus)
                            {
                                newBytes = TagExtersion.FourByteSwap(newBytes, (int)this.RegArea.AddressWidth / 8);
                                newValue = BitConverter.ToInt32(newBytes, 0);
                            }
                            else
                            {
                                newValue = value;
                            }
                        }
                        else
                        {
                            newValue = value;
                        }
                    }
                    else
                    {
                        newValue = value;
                    }
                    if (newValue != _Int32)
                    {
                        OldScaleValue = this.ScaleValue;
                        _Int32 = newValue;
                        _UInt32 = BitConverter.ToUInt32(newBytes, 0);
                        OnPropertyChanged(nameof(Int32));
                        OnPropertyChanged(nameof(UInt32));
                        // Float is raised here because, until a float is set directly, its getter
                        // reinterprets Int32's bits. For example, 0x3F800000 reads as 1.0.
                        OnPropertyChanged(nameof(Float));
                        if (Comment?.ViewType == RegViewType.Int32 ||
                       Comment?.ViewType == RegViewType.UInt32 ||
                        Comment?.ViewType == RegViewType.Float)
                        {
                            OldReading = this.OldScaleValue;
                            LastValueChangeTime = LastUpdateTime;
                            OnPropertyChanged(nameof(ScaleValue));
                            OnPropertyChanged(nameof(Reading));
                            UpdateCount++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This reinterprets Int32's bits as unsigned, e.g. -1 gives 4294967295.
        /// </summary>
        public uint UInt32 => BitConverter.ToUInt32(BitConverter.GetBytes(_Int32), 0);
        public long Int64
        {
            get => _Int64;
            set
            {
                // OldReading is overwritten with the raw previous value even when the new value is
                // equal and nothing else changes.
                if (Comment?.ViewType == RegViewType.Long ||
                     Comment?.ViewType == RegViewType.ULong ||
                      Comment?.ViewType == RegViewType.Double)
                {
                    OldReading = this._Int64;
                }
                if (value != _Int64)
                {

                    long newValue;
                    var newBytes = BitConverter.GetBytes(value);
                    if (Comment?.ViewType == RegViewType.Long ||
                        Comment?.ViewType == RegViewType.ULong ||
                        Comment?.ViewType == RegViewType.Double)
                    {
                        if (Comment.ByteSequence != 0)
                        {
                            // The swap happens only when ByteSequence is non-zero, equals the
                            // area's OCTByteSeq, and the protocol is Modbus.
                            if (Comment.ByteSequence == (int?)this.RegArea?.OCTByteSeq && IsModbus)
                            {
                                newBytes = TagExtersion.OCTByteSwap(newBytes, (int)this.RegArea.AddressWidth / 8);
                                newValue = BitConverter.ToInt64(newBytes, 0);
                            }
                            else
                            {
                                newValue = value;
                            }
                        }
                        else
                        {
                            newValue = value;
                        }
                    }
                    else
                    {
                        newValue = value;
                    }

                    if (newValue != _Int64)
                    {
                        OldScaleValue = this.ScaleValue;
                        _Int64 = newValue;
                        _UInt64 = BitConverter.ToUInt64(newBytes, 0);
                      

                        OnPropertyChanged(nameof(Int64));
                        OnPropertyChanged(nameof(UInt64));
                        // Double reinterprets Int64's bits until a double is set directly, e.g.
                        // 0x3FF0000000000000 reads as 1.0.
                        OnPropertyChanged(nameof(Double));
                        if (Comment?.ViewType == RegViewType.Long ||
                     Comment?.ViewType == RegViewType.ULong ||
                      Comment?.ViewType == RegViewType.Double)

                        {
                            LastValueChangeTime = LastUpdateTime;
                            OldReading = this.OldScaleValue;
                            OnPropertyChanged(nameof(ScaleValue));
                            OnPropertyChanged(nameof(Reading));
                            UpdateCount++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 八字节无符号值
        /// </summary>
        public ulong UInt64 => BitConverter.ToUInt64(BitConverter.GetBytes(_Int64), 0);

        /// <summary>
        /// 浮点值
        /// </summary>
        public float Float { get => _float ?? BitConverter.ToSingle(BitConverter.GetBytes(Int32), 0); set { if (_float != value) { OldScaleValue = ScaleValue; var oldValue = _float; _float = value; LastValueChangeTime = LastUpdateTime; OnPropertyChanged(nameof(Float)); if (Comment?.ViewType == RegViewType.Float) { OldReading = oldValue; OnPropertyChanged(nameof(ScaleValue)); OnPropertyChanged(nameof(Reading)); UpdateCount++; } } } }
        /// <summary>
        /// Once set, the stored double wins over Int64's bits. The setter stamps
        /// LastValueChangeTime whatever the view type.
        /// </summary>
        public double Double { get => _double ?? BitConverter.Int64BitsToDouble(Int64); set { if (_double != value) { OldScaleValue = ScaleValue; _double = value; LastValueChangeTime = LastUpdateTime; OnPropertyChanged(nameof(Double)); if (Comment?.ViewType == RegViewType.Double) { OldReading = OldScaleValue; OnPropertyChanged(nameof(ScaleValue)); OnPropertyChanged(nameof(Reading)); UpdateCount++; } } } }
        public BaseDevice Protocol { get; set; }
        /// <summary>
        /// Protocol must be non-null. Comment is resolved last because GetComment needs both
        /// Protocol and RegName.
        /// </summary>
        public RegInfo(BaseDevice protocol, string regName, RegArea regArea, int address) : this()
        {
            Protocol = protocol;
            RegName = regName;
            AreaName = regArea.AreaName;
            Address = address;
            this.RegArea = regArea;
            Comment = GetComment();

        }
        /// <summary>
        /// The area name is parsed from RegName, and the area is looked up from the protocol by
        /// that name.
        /// </summary>
        public RegInfo(BaseDevice protocol, string regName, int address) : this()
        {
            Protocol = protocol;
            RegName = regName;
            AreaName = TagExtersion.AreaParse(RegName);
            Address = address;
            this.RegArea = protocol.GetRegArea(AreaName);
            Comment = GetComment();
        }

        /// <summary>
        /// The address is parsed from the name as a decimal number.
        /// </summary>
        public RegInfo(BaseDevice protocol, string regName) : this(protocol, regName, TagExtersion.AddrParse(regName, AddressType.DEC))
        {

        }
        /// <summary>
        /// A clone is returned so edits to this register's annotation do not change the shared
        /// entry in Protocol.RegAnnotations. The fallback Scale 1 and Offset 0 leaves values
        /// unchanged.
        /// </summary>
        private RegAnnotation GetComment()
        {
            if (Protocol.RegAnnotations.TryGetValue(RegName, out RegAnnotation annontation))
            {
                return annontation.Clone();

            }
            return new RegAnnotation() { Scale = 1, Offset = 0, RegName = RegName };
        }
        /// <summary>
        /// 以字节形式复位位
        /// </summary>
        /// <param name="bitIndex">位索引，若为0，则通过监听寄存器实现</param>
        public bool ResetBit(int bitIndex = 0)
        {
            if (bitIndex == 0)
            {
                return Protocol.ResetBit(RegName);
            }
            else
            {
                if (this.RegArea.RegDataType == RegDataType.Bit)
                {
                    if (Value.GetValueOrDefault() == 1)
                    {
                        // With no argument these calls bind to the parameterless ResetBit and
                        // SetBit overloads, not the int overloads with a default of 0. C# prefers
                        // a candidate that needs no default arguments. So on a Bit area this call
                        // toggles the bit.
                        return ResetBit();
                    }
                    else
                    {
                        return SetBit();
                    }
                }
                // Value must be non-null here, or Value.Value throws InvalidOperationException.
                return Protocol.WriteReg(RegName, BitHelper.ReSetBit(Value.Value, bitIndex));
            }
        }
        /// <summary>
        /// 以逐位或者单Bool变量的形式
        /// </summary>
        public bool ResetBit()
        {
            if (!Protocol.Simulated)
            {
                return Protocol.ResetBit(RegName);
            }
            else
            {
                return Protocol.ListenReg[RegName].WriteReg("0");
            }
        }

        /// <summary>
        /// 延时复位
        /// </summary>
        public async Task<bool> DelayResetBit(int delay = 500)
        {
            await Task.Delay(delay);
            return ResetBit();
        }

        /// <summary>
        /// 以字节码形式置位
        /// </summary>
        public bool SetBit(int bitIndex = 0)
        {
            if (bitIndex == 0)
            {
                return Protocol.SetBit(RegName);
            }
            else
            {
                return Protocol.WriteReg(RegName, BitHelper.SetBit(Value.Value, bitIndex));
            }
        }
        public async Task<bool> DelaySetBit(int delay = 500)
        {
            await Task.Delay(delay);
            return SetBit();
        }
        /// <summary>
        /// 以位数值为1置位
        /// </summary>
        public bool SetBit()
        {
            if (!Protocol.Simulated)
            {
                return Protocol.SetBit(RegName);
            }
            else
            {
                return Protocol.ListenReg[RegName].WriteReg("1");
            }
        }
        /// <summary>
        /// 写数据
        /// </summary>
        public bool WriteReg(params int[] writeParams)
        {
            if (!Protocol.Simulated)
            {
                return Protocol.WriteReg(RegName, writeParams);
            }
            else
            {
                // In simulation with the default kind, each element goes to the register at the
                // next address in the same area. For example, [5, 6, 7] from address 100 fill 100,
                // 101 and 102. Missing registers are skipped, and the method still returns true.
                if (RegKind == default(RegKind))
                {
                    var reg = Protocol.ListenReg[RegName];
                    for (int i = 0; i < writeParams.Length; i++)
                    {

                        if (reg != null)
                        {
                            reg.WriteReg($"{writeParams[i]}");
                            var nextAddress = reg.Address + 1;
                            reg = Protocol.ListenReg.Values.FirstOrDefault(t => t.RegArea == reg.RegArea && t.Address == nextAddress);
                        }

                    }
                    return true;
                }
                else
                {
                    // Other kinds write only the first element, so the array needs at least one
                    // element.
                    return WriteReg($"{writeParams[0]}");
                }
            }
        }

        /// <summary>
        /// 写数据
        /// </summary>
        [Obsolete("此方法按照顺序推算地址,如果不同设备的顺序定义不一样容易导致错误,请改用 WriteMulReg ,以字典形式写入plc")]
        public bool WriteObject(Encoding encoding, params object[] objs)
        {
            return Protocol.WriteObject(RegName, encoding, objs);
        }
        /// <summary>
        /// 写脉冲
        /// </summary>
        /// <param name="pluseWidth">脉宽时间 ms</param>
        /// <param name="pluseType">脉冲类型</param>
        public Task<bool> WritePluse(int pluseWidth, PluseType pluseType = PluseType.Pulse)
        {

            // Runs on a worker thread. The lock keeps two pulses on the same register from
            // interleaving, and Sleep holds the thread for the pulse width.
            return Task.Factory.StartNew(() =>
            {
                lock (this)
                {
                    // If the first write fails, the second is not attempted.
                    if (!WriteReg(pluseType == PluseType.Pulse ? 1 : 0))
                    {
                        return false;
                    }
                    System.Threading.Thread.Sleep(pluseWidth);
                    return WriteReg(pluseType == PluseType.Pulse ? 0 : 1);
                }
            });
        }
        /// <summary>
        /// 写上升沿脉冲
        /// </summary>
        public Task<bool> WriteRising(int pluseWidth = 10)
        {
            // Negative writes 0 and then 1, so the pulse ends on a rising edge. WriteFalling uses
            // Pulse, which writes 1 and then 0 and ends on a falling edge.
            return WritePluse(pluseWidth, PluseType.Negative);

        }
        /// <summary>
        /// 写下降沿脉冲
        /// </summary>
        public Task<bool> WriteFalling(int pluseWidth = 10)
        {
            return WritePluse(pluseWidth, PluseType.Pulse);
        }
        /// <summary>
        /// 写数据
        /// </summary>
        public bool WriteReg(string writeStr)
        {
            if (Comment.ViewType == RegViewType.Default || Comment.ViewType == RegViewType.Boolean)
            {
                if (string.IsNullOrEmpty(writeStr))
                {
                    ScadaExtersion.PrintTraceError("写入的值不能为空,寄存器:" + Protocol?.DeviceID + "." + this.RegName);
                    return false;
                }
                double writeNumber;
                if (double.TryParse(writeStr, out writeNumber))
                {
                    double scaleNumber;
                    //计算下标转换
                    if (Comment.Scale < 1)
                    {
                        // Example: Scale 0.1 and Offset 0 turn "25" into 250, which ScaleValue
                        // reads back as 250 * 0.1 = 25.
                        scaleNumber = (writeNumber - (double)Comment.Offset) * (1.0 / (double)Comment.Scale);
                    }
                    else if (Comment.Scale > 1)
                    {
                        scaleNumber = (writeNumber - (double)Comment.Offset) / (double)Comment.Scale;
                    }
                    else
                    {
                        scaleNumber = writeNumber;
                    }

                    if (RegKind != default(RegKind) || (Protocol?.Simulated ?? false))
                    {
                        // Math.Round rounds halves to even, so 2.5 is stored as 2 and 3.5 as 4.
                        // LastUpdateTime is stamped first: the Value setter copies it into
                        // LastValueChangeTime and its Reading change is handled with it.
                        LastUpdateTime = DateTime.Now;
                        Value = (int)Math.Round(scaleNumber);
                        return true;
                    }

                    // The device write gets the original text, not scaleNumber. scaleNumber is
                    // only used for the local store above.
                    return Protocol.WriteMulReg(new Dictionary<string, string>() { [this.RegName] = writeStr }, null);
                }
                else
                {
                    Protocol?.Log?.Error(RegName + " 写入数据解析错误,期望为数字,写入数据为字符串,写入内容:" + writeStr);
                    return false;
                }
            }
            else
            {
                // Null is treated as empty text, which fails the number parse below for non-String
                // views.
                writeStr = writeStr ?? "";
                int num = 1;
                if (this.RegArea != null)
                {
                    num = (int)this.RegArea.AddressWidth / 8;
                }

                double scaleValue = 0;
                if (Comment.ViewType != RegViewType.String)
                {
                    if (double.TryParse(writeStr, out double doubleValue))
                    {

                        if (Comment.ViewType == RegViewType.Float || Comment.ViewType == RegViewType.Double)
                        {
                            // This inverts ScaleValue (raw * Scale + Offset). Example: Scale 0.1,
                            // Offset 0 and "12.34" give 123.4, which integer views round to 123
                            // and Float/Double keep. The value must fit the target type, since
                            // casting an out-of-range double has no defined result.
                            scaleValue = (doubleValue - (double)Comment.Offset) / (double)Comment.Scale;
                        }
                        else
                        {
                            scaleValue = Math.Round((doubleValue - (double)Comment.Offset) / (double)Comment.Scale);
                        }
                    }
                    else
                    {
                        Protocol?.Log.Error(RegName + " 写入数据解析错误,期望为数字,写入数据为字符串");
                        return false;
                    }

                }
                // LastUpdateTime is stamped before the local setters below run, because they copy
                // it into LastValueChangeTime.
                if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                {
                    LastUpdateTime = DateTime.Now;
                }
                ushort v1;
                short v2;
                ushort v3;
                int v4;
                uint v5;
                float v6;
                long v7;
                ulong v8;
                double v9;
                switch (Comment.ViewType)
                {
                    case RegViewType.BCD:
                        {
                            v1 = 0;
                            if (Comment.ByteSequence != 0)
                            {
                                // The swap happens only when ByteSequence is non-zero, differs
                                // from the area's own order, and the protocol is Modbus. num is
                                // the number of bytes per address.
                                if (Comment.ByteSequence != (int?)this.RegArea?.TowByteSeq && IsModbus)
                                {
                                    v1 = BitConverter.ToUInt16(TagExtersion.TowByteSwap(BitConverter.GetBytes((short)scaleValue), num), 0);
                                }
                                else
                                {
                                    v1 = (ushort)scaleValue;
                                }
                            }
                            else
                            {
                                v1 = (ushort)scaleValue;
                            }
                            // The decimal digits are reread as hex so the register holds BCD, e.g.
                            // 1234 becomes 0x1234 = 4660. A value above 9999 does not fit a ushort
                            // once read as hex and makes Convert.ToUInt16 throw. Any byte swap has
                            // already been applied at this point.
                            v1 = Convert.ToUInt16(string.Format("{0}", v1), 16);
                            // Unlike the other cases, the BCD local store applies only to Memnory
                            // and Const kinds or simulation.
                            if (this.RegKind == RegKind.Memnory || this.RegKind == RegKind.Const || this.Protocol.Simulated)
                            {
                                Short = BitConverter.ToInt16(BitConverter.GetBytes(v1), 0);
                                return true;
                            }
                            return Protocol.WriteObject(RegName, Encoding.Default, v1);

                        }
                    case RegViewType.Short:
                        v2 = 0;
                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.TowByteSeq && IsModbus)
                            {
                                v2 = BitConverter.ToInt16(TagExtersion.TowByteSwap(BitConverter.GetBytes((short)scaleValue), num), 0);
                            }
                            else
                            {
                                v2 = (short)scaleValue;
                            }
                        }
                        else
                        {
                            v2 = (short)scaleValue;
                        }

                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Short = v2;
                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v2);

                    case RegViewType.UShort:
                        v3 = 0;
                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.TowByteSeq && IsModbus)
                            {
                                v3 = BitConverter.ToUInt16(TagExtersion.TowByteSwap(BitConverter.GetBytes((ushort)scaleValue), num), 0);
                            }
                            else
                            {
                                v3 = (ushort)scaleValue;
                            }
                        }
                        else
                        {
                            v3 = (ushort)scaleValue;
                        }
                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Short = BitConverter.ToInt16(BitConverter.GetBytes(v3), 0);
                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v3);
                    case RegViewType.Int32:
                        v4 = 0;
                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.FourByteSeq && IsModbus)
                            {
                                v4 = BitConverter.ToInt32(TagExtersion.FourByteSwap(BitConverter.GetBytes((int)scaleValue), num), 0);
                            }
                            else
                            {
                                v4 = (int)scaleValue;
                            }
                        }
                        else
                        {
                            v4 = (int)scaleValue;
                        }
                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Int32 = v4;
                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v4);

                    case RegViewType.UInt32:
                        v5 = 0;
                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.FourByteSeq && IsModbus)
                            {
                                v5 = BitConverter.ToUInt32(TagExtersion.FourByteSwap(BitConverter.GetBytes((uint)scaleValue), num), 0);
                            }
                            else
                            {
                                v5 = (uint)scaleValue;
                            }
                        }
                        else
                        {
                            v5 = (uint)scaleValue;
                        }
                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Int32 = BitConverter.ToInt32(BitConverter.GetBytes(v5), 0);

                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v5);
                    case RegViewType.Float:
                        v6 = 0;
                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.FourByteSeq && IsModbus)
                            {
                                v6 = BitConverter.ToSingle(TagExtersion.FourByteSwap(BitConverter.GetBytes((float)scaleValue), num), 0);
                            }
                            else
                            {
                                v6 = (float)scaleValue;
                            }
                        }
                        else
                        {
                            v6 = (float)scaleValue;
                        }
                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Float = v6;
                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v6);

                    case RegViewType.Long:
                        v7 = 0;
                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.OCTByteSeq && IsModbus)
                            {
                                v7 = BitConverter.ToInt64(TagExtersion.OCTByteSwap(BitConverter.GetBytes((long)scaleValue), num), 0);
                            }
                            else
                            {
                                v7 = (long)scaleValue;
                            }
                        }
                        else
                        {
                            v7 = (long)scaleValue;
                        }
                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Int64 = v7;
                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v7);

                    case RegViewType.ULong:
                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.OCTByteSeq && IsModbus)
                            {
                                v8 = BitConverter.ToUInt64(TagExtersion.OCTByteSwap(BitConverter.GetBytes((ulong)scaleValue), num), 0);
                            }
                            else
                            {
                                v8 = (ulong)scaleValue;
                            }
                        }
                        else
                        {
                            v8 = (ulong)scaleValue;
                        }
                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Int64 = BitConverter.ToInt64(BitConverter.GetBytes(v8), 0);
                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v8);

                    case RegViewType.Double:

                        if (Comment.ByteSequence != 0)
                        {
                            if (Comment.ByteSequence != (int?)this.RegArea?.OCTByteSeq && IsModbus)
                            {
                                v9 = BitConverter.ToDouble(TagExtersion.OCTByteSwap(BitConverter.GetBytes((double)scaleValue), num), 0);
                            }
                            else
                            {
                                v9 = (double)scaleValue;
                            }
                        }
                        else
                        {
                            v9 = (double)scaleValue;
                        }
                        if (this.RegKind != default(RegKind) || this.Protocol.Simulated)
                        {
                            Double = v9;
                            return true;
                        }
                        return Protocol.WriteObject(RegName, Encoding.Default, v9);
                    case RegViewType.String:
                        var encoding = GetEncoding();
                        var srcBytes = encoding.GetBytes(writeStr);
                        int length;
                        // With StringLength null or 0, the whole encoded text is written.
                        if (Comment.StringLength != null && Comment.StringLength != 0)
                        {
                            length = Comment.StringLength.Value;
                        }
                        else
                        {
                            length = srcBytes.Length;
                        }



                        int dataLength = length;

                        // 如果是 DTL 开头的数据，保持原长度
                        if (IsDtlName(RegName))
                        {
                            dataLength = srcBytes.Length;
                        }


                        // The encoded bytes are cut to dataLength and never padded. A cut inside a
                        // multi-byte character decodes to a replacement character.
                        var bytes = encoding.GetBytes(writeStr).Take(dataLength).ToArray();
                        if (this.RegKind != default(RegKind) || (Protocol?.Simulated ?? false))
                        {
                            StringValue = encoding.GetString(bytes);
                            return true;
                        }
                        return Protocol.WriteObject(this.RegName, encoding, encoding.GetString(bytes));


                    // A view type with no case here writes nothing and returns false.
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// 写反
        /// </summary>
        public bool Reverse()
        {
            // Locally stored or simulated registers toggle on the scaled value. Device registers
            // toggle on the raw Value. A null value counts as non-zero, so 0 is written.
            if ((Protocol?.Simulated ?? false) || this.RegKind != default(RegKind))
            {
                return WriteReg($"{(this.ScaleValue == 0 ? 1 : 0)}");
            }
            else
            {
                return WriteReg(this.Value == 0 ? 1 : 0);
            }
        }

        /// <summary>
        /// 上次数据改变时间
        /// </summary>
        public DateTime LastValueChangeTime
        {
            get
            {
                // The first read stamps the current time, so the getter never returns MinValue.
                if (_LastValueChangeTime == DateTime.MinValue)
                {
                    _LastValueChangeTime = DateTime.Now;
                }
                return _LastValueChangeTime;
            }
            set
            {
                if (value != _LastValueChangeTime)
                {
                    // UpdateInterval is the gap in milliseconds between changes, e.g. 10:00:00.000
                    // then 10:00:01.250 gives 1250. It is only computed once there has been a
                    // previous value.
                    if (OldValue != null)
                    {
                        UpdateInterval = (int)((value - _LastValueChangeTime).TotalMilliseconds);

                    }
                    _LastValueChangeTime = value;
                    OnPropertyChanged(nameof(LastValueChangeTime));
                }
            }
        }
        /// <summary>
        /// 数据时间
        /// </summary>
        public DateTime LastUpdateTime
        {
            get => _LastUpdateTime; set
            {
                if (value != _LastUpdateTime)
                {
                    // UpdateRate is the gap in milliseconds since the previous update stamp.
                    UpdateRate = (int)(value - _LastUpdateTime).TotalMilliseconds;
                    _LastUpdateTime = value;
                    OnPropertyChanged(nameof(LastUpdateTime));
                }
            }
        }
        /// <summary>
        /// 区
        /// </summary>
        public RegArea RegArea { get; set; }

        /// <summary>
        /// ASCII 2区32位长度
        /// </summary>
        public string ASCII
        {
            get
            {
                // An explicitly assigned string wins over decoding the raw bytes.
                if (_ascII != null)
                {
                    return _ascII;
                }
                if (OriginalBytes == null)
                {
                    return null;
                }
                if (Value.HasValue && RegArea != null)
                {
                    // With StringSeq.Reverse the bytes are decoded in reverse order, e.g. 0x41
                    // 0x42 reads as "BA" instead of "AB".
                    if (RegArea.StringSeq == StringSeq.Reverse)
                    {
                        return Encoding.ASCII.GetString(OriginalBytes.Reverse().ToArray());
                    }
                    else
                    {
                        return Encoding.ASCII.GetString(OriginalBytes);
                    }
                }
                return null;

            }
            set
            {
                if (_ascII != value)
                {
                    _ascII = value;

                    if (Comment?.ViewType == RegViewType.String)
                    {
                        // This writes the field directly, which skips the UpdateInterval
                        // computation in the LastValueChangeTime setter.
                        _LastValueChangeTime = LastUpdateTime;
                        OnPropertyChanged(nameof(ASCII));
                        OnPropertyChanged(nameof(LastValueChangeTime));
                        UpdateCount++;
                    }

                }
            }
        }
        public string StringValue
        {
            // When no string has been stored, the value decoded from the raw bytes is used.
            get => _StringValue ?? ASCII; set
            {
                if (_StringValue != value)
                {
                    OldReading = this._StringValue;
                    _StringValue = value;
                    if (Comment?.ViewType == RegViewType.String)
                    {
                        LastValueChangeTime = LastUpdateTime;
                        OnPropertyChanged(nameof(ScaleValue));
                        OnPropertyChanged(nameof(Reading));
                        UpdateCount++;
                    }
                }
            }
        }
        /// <summary>
        /// 更新速率
        /// </summary>
        public int UpdateRate
        {
            get => _UpdateRate; internal set
            {
                if (value != _UpdateRate)
                {

                    _UpdateRate = value;
                    OnPropertyChanged(nameof(UpdateRate));
                }
            }
        }
        /// <summary>
        /// 比例变换值
        /// </summary>
        public double? ScaleValue
        {
            get
            {
                double? value = null;
                if (Comment != null)
                {
                    //判断用什么类型来读回数据
                    if (Comment.ViewType == RegViewType.Default
                        || Comment.ViewType == RegViewType.Boolean)
                    {
                        if (Value == null)
                        {
                            value = null;
                        }
                        else
                        {
                            value = (double)Value;
                        }

                    }
                    else
                    {

                        switch (Comment.ViewType)
                        {
                            case RegViewType.Short:
                                value = (double)Short;
                                break;
                            case RegViewType.UShort:
                                value = (double)UShort;
                                break;
                            case RegViewType.Int32:
                                value = (double)Int32;
                                break;
                            case RegViewType.UInt32:
                                value = (double)UInt32;
                                break;
                            case RegViewType.Float:
                                // Goes through the float's text so the double keeps the short
                                // decimal form. For example 0.1f becomes 0.1, where a direct cast
                                // would give 0.100000001490116.
                                value = double.Parse($"{this.Float}");
                                break;
                            case RegViewType.Long:
                                value = (double)Int64;
                                break;
                            case RegViewType.ULong:
                                value = (double)UInt64;
                                break;
                            case RegViewType.Double:
                                value = Double;
                                break;
                            case RegViewType.BCD:
                                if (Value != null)
                                {
                                    // BCD is read back by printing the raw value in hex and
                                    // parsing the digits as decimal, e.g. Value 0x1234 (4660)
                                    // gives 1234. A digit A to F, e.g. 0x12AB, or a negative Value
                                    // makes the parse fail and leaves the value null.
                                    if (double.TryParse(Value.Value.ToString("X4"), out double result))
                                    {
                                        value = result;
                                    }
                                }
                                break;

                            default:

                                break;
                        }
                    }





                    // For Memnory and Const kinds a missing value reads as 0. That 0 is returned
                    // without scale or offset applied.
                    if (value == null)
                    {
                        if (RegKind == RegKind.Memnory || RegKind == RegKind.Const)
                        {
                            if (Comment.ViewType != RegViewType.String)
                            {
                                value = 0;
                            }
                        }
                        return value;
                    }
                    // Example: raw 250, Scale 0.1 and Offset -5 give 20.
                    return value.Value * (Comment?.Scale ?? 1) + (Comment?.Offset ?? default(double));
                }
                else
                {
                    if (Value == null)
                    {
                        return null;
                    }
                    return (double)Value;
                }
            }
        }
        private void UpdateReadingWithoutUnitValue()
        {
            if (lastStringValueUpdatetime != LastValueChangeTime)
            {
                _readingWithoutUnit = getReadingWithoutUnit();
                // The stamp is only recorded for non-empty text, so an empty result is recomputed
                // on every read.
                if (!string.IsNullOrEmpty(_readingWithoutUnit))
                {
                    lastStringValueUpdatetime = LastValueChangeTime;
                }
            }
        }
        private string getReadingWithoutUnit()
        {
            if (Comment != null)
            {

                if (Comment.ViewType == RegViewType.String)
                {
                    if (Comment.HasFormat)
                    {
                        return string.Format(Comment.StringFormat, StringValue);
                    }
                    else
                    {
                        return StringValue;
                    }
                }
                else if (Comment.HasDataDictionary)
                {
                    // Entries are checked in order and the first match wins. A null ScaleValue
                    // matches no entry.
                    foreach (var dictionaryItem in Comment.DataDictionary)
                    {
                        if (dictionaryItem.DictionaryType == DictionaryType.ValueTable)
                        {

                            if (ScaleValue == dictionaryItem.Key)
                            {
                                return dictionaryItem.Value ?? "";
                            }
                        }
                        else if (dictionaryItem.DictionaryType == DictionaryType.范围表)
                        {
                            if (dictionaryItem.MinValue != null && dictionaryItem.MaxValue != null)
                            {
                                // Both bounds are exclusive, so a value equal to MinValue or
                                // MaxValue does not match.
                                if (ScaleValue > dictionaryItem.MinValue
                                    && ScaleValue < dictionaryItem.MaxValue)
                                {
                                    return dictionaryItem.Value ?? "";
                                }
                            }
                            else if (dictionaryItem.MinValue != null)
                            {
                                if (ScaleValue > dictionaryItem.MinValue)
                                {
                                    return dictionaryItem.Value ?? "";
                                }
                            }
                            else if (dictionaryItem.MaxValue != null)
                            {
                                if (ScaleValue < dictionaryItem.MaxValue)
                                {
                                    return dictionaryItem.Value ?? "";
                                }
                            }
                        }
                    }
                }

                if (ScaleValue == null)
                {
                    return "";
                }
                else if (Comment.HasNumberForamt)
                {
                    return ScaleValue.Value.ToString(Comment.StringFormat) ?? "";
                }
                else if (Comment.HasFormat)
                {
                    string re = "";
                    if (Comment.IsBcdStringFormat)
                    {
                        // The value is truncated toward zero before formatting, e.g. 12.9 prints
                        // as 12.
                        re = string.Format($"{Comment.StringFormat}", (long)ScaleValue.Value);
                    }
                    else if (Comment.IsStringFormat)
                    {
                        re = string.Format($"{Comment.StringFormat}", ScaleValue);
                    }
                    else if (Comment.IsValueFormat)
                    {
                        re = ScaleValue.Value.ToString(Comment.StringFormat);
                    }
                    return re ?? "";
                }
                else
                {
                    // G6 keeps six significant digits, e.g. 123456789 shows as 1.23457E+08.
                    return $"{ScaleValue.Value:G6}";
                }
            }
            return $"{ScaleValue?.ToString("G6")}" ?? "";
        }
        /// <summary>
        /// 读回值
        /// </summary>
        public string ReadingWithoutUnit
        {
            get
            {
                // The text is cached per LastValueChangeTime and rebuilt only after a change or
                // while nothing is cached.
                if (_readingWithoutUnit == null || lastStringValueUpdatetime != LastValueChangeTime)
                {
                    UpdateReadingWithoutUnitValue();
                }
                return _readingWithoutUnit;
            }
        }
        /// <summary>
        /// 读回值
        /// </summary>
        public string Reading
        {
            get
            {
                var re = ReadingWithoutUnit;
                if (re != null)
                {
                    if (!string.IsNullOrEmpty(Comment?.Unit))
                    {
                        // The unit is added after a space unless the text already ends with it.
                        // For example "25" with "°C" gives "25 °C", while a table text "25°C" is
                        // left as it is.
                        if (!re.EndsWith(Comment.Unit))
                        {
                            return re + " " + Comment.Unit;
                        }
                        else
                        {
                            return re;
                        }
                    }
                    else
                    {
                        return re;
                    }
                }
                else
                {
                    return re;
                }
            }
        }
        internal object Extend { get; set; }

        public Encoding GetEncoding()
        {
            return Comment?.GetEncoding() ?? Encoding.Default;
        }

        public override string ToString()
        {
            return RegName + $@":【{Comment?.Variable}】 {Reading}";
        }


        /// <summary>
        /// Also true when Comment is null and RegName is not.
        /// </summary>
        public bool IsUserDefined => Comment?.Variable != RegName;

        public void OnCustomEventTrigger(CustomerEventTriggerEventArgs regCustomerEventTrigger)
        {

            CustomerEventTrigger?.Invoke(this, regCustomerEventTrigger);
        }
        private bool isFourBitData
        {
            get
            {
                return Comment?.ViewType == RegViewType.Int32 ||
                    Comment?.ViewType == RegViewType.UInt32 ||
                    Comment?.ViewType == RegViewType.Float;
            }
        }
        private bool isEightBitData
        {
            get
            {
                return Comment?.ViewType == RegViewType.Long ||
                    Comment?.ViewType == RegViewType.ULong ||
                    Comment?.ViewType == RegViewType.Double;

            }
        }
        private bool isTwoBitData
        {
            get
            {
                return Comment?.ViewType == RegViewType.Short ||
                                Comment?.ViewType == RegViewType.UShort;
            }
        }
        private bool isDefaultData
        {
            get
            {
                return Comment?.ViewType == RegViewType.Default ||
                                Comment?.ViewType == RegViewType.Boolean ||
                                Comment?.ViewType == RegViewType.BCD;
            }
        }
        /// <summary>
        /// 拷贝
        /// </summary>
        public void Copy(RegInfo src)
        {
            State = src.State;
            // src.Value reads as 0 instead of null when src is simulated.
            if (_Value != src.Value)
            {
                if (isDefaultData)
                {
                    OldValue = _Value;
                    OldScaleValue = this.ScaleValue;
                    this.OldReading = this.ReadingWithoutUnit;
                }
                _Value = src.Value;
                _OriginalBytes = null;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(OldValue));
                OnPropertyChanged(nameof(ASCII));
                OnPropertyChanged(nameof(BCDCode));
                if (Comment?.ViewType == RegViewType.Default ||
                                Comment.ViewType == RegViewType.BCD)
                {
                    OldScaleValue = this.OldValue;
                    LastValueChangeTime = src.LastUpdateTime;
                    this.OldReading = this.ReadingWithoutUnit;
                    OnPropertyChanged(nameof(ScaleValue));
                    OnPropertyChanged(nameof(Reading));
                    UpdateCount++;
                }
            }
            if (_short != src.Short)
            {
                if (isTwoBitData)
                {
                    OldScaleValue = this.ScaleValue;
                    this.OldReading = this.ReadingWithoutUnit;
                }
                _short = src.Short;
                OnPropertyChanged(nameof(Short));
                OnPropertyChanged(nameof(UShort));
                if (isTwoBitData)
                {
                    LastValueChangeTime = src.LastUpdateTime;
                    OnPropertyChanged(nameof(ScaleValue));
                    OnPropertyChanged(nameof(Reading));
                    UpdateCount++;
                }
            }
            if (_Int32 != src.Int32)
            {
                if (isFourBitData)
                {
                    OldScaleValue = this.ScaleValue;
                    this.OldReading = this.ReadingWithoutUnit;
                }
                _Int32 = src.Int32;
                OnPropertyChanged(nameof(Int32));
                OnPropertyChanged(nameof(UInt32));
                OnPropertyChanged(nameof(Float));
                if (isFourBitData)
                {
                    LastValueChangeTime = src.LastUpdateTime;
                    OnPropertyChanged(nameof(ScaleValue));
                    OnPropertyChanged(nameof(Reading));
                    UpdateCount++;
                }
            }
            if (_Int64 != src.Int64)
            {
                if (isEightBitData)
                {
                    OldScaleValue = this.ScaleValue;
                    this.OldReading = this.ReadingWithoutUnit;
                }
                _Int64 = src.Int64;
                OnPropertyChanged(nameof(Int64));
                OnPropertyChanged(nameof(UInt64));
                OnPropertyChanged(nameof(Double));
                if (isEightBitData)
                {
                    LastValueChangeTime = src.LastUpdateTime;
                    OnPropertyChanged(nameof(ScaleValue));
                    OnPropertyChanged(nameof(Reading));
                    UpdateCount++;
                }
            }
            // The update stamp is copied last, after the change times above were taken from src.
            LastUpdateTime = src.LastUpdateTime;
        }
        public int UpdateCount { get => _UpdateCount; set { if (value != _UpdateCount) { _UpdateCount = value; OnPropertyChanged(nameof(UpdateCount)); } } }
        public int UpdateInterval { get => _UpdateInterval; set { if (value != _UpdateInterval) { _UpdateInterval = value; OnPropertyChanged(nameof(UpdateInterval)); } } }
        /// <summary>
        /// A null, empty or unknown name returns ScaleValue. The raw-value names are read by
        /// reflection.
        /// </summary>
        public object GetValue(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(ScaleValue))
            {
                return ScaleValue;
            }
            else if (propertyName == nameof(Reading))
            {
                return Reading;
            }
            else if (propertyName == nameof(Value)
                || propertyName == nameof(Short)
                || propertyName == nameof(UShort)
                || propertyName == nameof(Int32)
                || propertyName == nameof(UInt32)
                || propertyName == nameof(Float)
                || propertyName == nameof(Int64)
                || propertyName == nameof(UInt64)
                || propertyName == nameof(Double)
                || propertyName == nameof(BCDCode))
            {
                return this.GetType().GetProperty(propertyName)?.GetValue(this);
            }
            else if (propertyName == nameof(UpdateInterval))
            {
                return UpdateInterval;
            }
            else if (propertyName == nameof(UpdateCount))
            {
                return UpdateCount;
            }
            return ScaleValue;
        }
        /// <summary>
        /// 判断字符串是否是 DTL 开头
        /// </summary>
        private static bool IsDtlName(string s)
        {
            // The name must be "DTL" followed by at least one digit. "DTL12" matches, while "DTL"
            // and "DTLX" do not. char.IsDigit also accepts non-Latin decimal digits.
            if (string.IsNullOrEmpty(s) || s.Length <= 3) return false;
            if (!s.StartsWith("DTL", StringComparison.Ordinal)) return false;
            // 剩余部分应为数字
            for (int i = 3; i < s.Length; i++)
                if (!char.IsDigit(s[i])) return false;
            return true;
        }
    }
}
