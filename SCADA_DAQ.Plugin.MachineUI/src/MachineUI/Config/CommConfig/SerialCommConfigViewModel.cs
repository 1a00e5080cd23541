/*
 * Edits a serial port setup as a bindable view model. Its AutoViewProperty attributes describe how
 * each field is shown, and its XmlAttribute marks store each value as an attribute under a
 * SerialComm root. ToString writes the five port settings separated by commas, followed by
 * timeout, minimum interval and share flag in brackets. UpdatePropertyByStr parses that text back,
 * and the explicit conversion builds a SCADA.CommConfig.SerialCommConfig. Timeout, MinInterval,
 * ShareComm and CanShare come from the base class.
 */
using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config.CommConfig
{
    /// <summary>
    /// 串口通信配置
    /// </summary>
    [Serializable]
    [XmlRoot("SerialComm")]
    public class SerialCommConfigViewModel : BaseCommViewModel
    {

        #region 设备属性
        /// <summary>
        /// 端口号
        /// </summary>
        [AutoViewProperty("端口号", Icon = "SerialPort", StringType = StringType.IsComPort)]
        [Required]
        [XmlAttribute]
        public string PortName
        {
            get { return _PortName; }
            set
            {
                // Equal values are ignored, so views bound to PortName are not notified again.
                if (value != _PortName)
                {
                    _PortName = value;
                    OnPropertyChanged("PortName");
                }
            }
        }
        private string _PortName = "COM1";
        /// <summary>
        /// 波特率
        /// </summary>
        [AutoViewProperty("波特率", Icon = "Vibrate", StringType = StringType.IsBaudRate)]
        [Required]
        [XmlAttribute]
        public int BaudRate
        {
            get { return _BaudRate; }
            set
            {
                if (value != _BaudRate)
                {
                    _BaudRate = value;
                    OnPropertyChanged("BaudRate");
                }
            }
        }
        private int _BaudRate = 9600;

        /// <summary>
        /// 校验位
        /// </summary>
        [AutoViewProperty("校验位", Icon = "CheckboxMarkedOutline")]
        [Required]
        [XmlAttribute]
        public Parity Parity
        {
            get { return _Parity; }
            set
            {
                if (value != _Parity)
                {
                    _Parity = value;
                    OnPropertyChanged("Parity");
                }
            }
        }
        /// <summary>
        /// No initializer, so it starts at the enum's default, Parity.None.
        /// </summary>
        private Parity _Parity;
        /// <summary>
        /// 数据位
        /// </summary>
        [AutoViewProperty("数据位", Icon = "CableData", OptionItemsSource = "DataBitSrc", StringType = StringType.IsLimited,
           SelectedValuePath = "Key", DisplayMemberPath = "Key")]
        [Required]
        [XmlAttribute]
        public int DataBits
        {
            get { return _DataBits; }
            set
            {
                if (value != _DataBits)
                {
                    _DataBits = value;
                    OnPropertyChanged("DataBits");
                }
            }
        }
        private int _DataBits = 8;
        /// <summary>
        /// Supplies the DataBits choices named by OptionItemsSource. Key and value are equal, so
        /// Key is both shown and stored. XmlIgnore keeps the list out of the saved XML.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, int> DataBitSrc { get; set; } = new Dictionary<int, int>() { { 8, 8 }, { 7, 7 }, { 6, 6 }, { 5, 5 } };

        /// <summary>
        /// 停止位
        /// </summary>
        [AutoViewProperty("停止位", Icon = "StopCircleOutline")]
        [Required]
        [XmlAttribute]
        public StopBits StopBits
        {
            get { return _StopBits; }
            set
            {
                if (value != _StopBits)
                {
                    _StopBits = value;
                    OnPropertyChanged("StopBits");
                }
            }
        }
        /// <summary>
        /// The default is one stop bit, matching the 9600, no parity, 8 data bits defaults above.
        /// </summary>
        private StopBits _StopBits = StopBits.One;
        #endregion



        /// <summary>
        /// 转字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            //PortName,BaudRate,Parity,DataBits,StopBits[T:1000 MI:10 S:true ]
            return $"{PortName},{BaudRate},{Parity},{DataBits},{StopBits}[T:{Timeout} MI:{MinInterval} S:{ShareComm} ]";
        }

        /// <summary>
        /// Every value is parsed into locals before any property is set. A parse failure therefore
        /// throws into the empty catch and leaves the object unchanged, and null or empty text also
        /// changes nothing.
        /// </summary>
        public override void UpdatePropertyByStr(string str)
        {
            //COM4,9600,None,8,One[T:0 MI:0 S:False]      COM1,70000,Even,6,Two
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }
                // Takes the text before the first [ and splits it on commas, so
                // COM1,9600,None,8,One[...] yields five entries. Text with no [ gives an empty
                // match, a single empty entry, and values[1] then throws.
                var values = System.Text.RegularExpressions.Regex.Match(str, "^\\S+(?=\\[)").Value.Split(',');
                var protName = values[0];
                var baud = int.Parse(values[1]);
                // Enum.Parse here is case-sensitive, so the names must match as ToString writes
                // them, such as None or Even.
                var parity = (Parity)Enum.Parse(typeof(Parity), values[2]);
                var dataBit = int.Parse(values[3]);
                var stopBits = (StopBits)Enum.Parse(typeof(StopBits), values[4]);
                // The bracket is a character class, so the lookbehind needs one of its letters
                // right before a colon. In [T:1000 MI:10 S:True ] this gives T:1000, and the value
                // must be followed by whitespace.
                var timeout = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[Timeout|T]:)\\d+(?=\\s)").Value);
                // Here the match lands on the I: of MI:, giving 10.
                var minInterval = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[MinInterval|MI]:)\\d+(?=\\s)").Value);
                // Requires whitespace after the value, which is why ToString puts a space before
                // the closing bracket. S:True gives true.
                var share = bool.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=[Share|S]:)\\S+(?=\\s)").Value);

                PortName = protName;
                BaudRate = baud;
                Parity = parity;
                DataBits = dataBit;
                StopBits = stopBits;
                Timeout = timeout;
                MinInterval = minInterval;
                ShareComm = share;
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// CanShare and ShareComm are copied separately; only ShareComm appears in the text form.
        /// </summary>
        public static explicit operator SCADA.CommConfig.SerialCommConfig(SerialCommConfigViewModel viewModel)
        {
            return new SCADA.CommConfig.SerialCommConfig()
            {
                BaudRate = viewModel.BaudRate,
                DataBits = viewModel.DataBits,
                MinInterval = viewModel.MinInterval,
                Parity = viewModel.Parity,
                PortName = viewModel.PortName,
                StopBits = (int)viewModel.StopBits == 0 ? StopBits.One : viewModel.StopBits,//通讯交互停止位不能为0
                Timeout = viewModel.Timeout,
                ShareComm = viewModel.ShareComm,
                CanShare = viewModel.CanShare
            };
        }
    }
}
