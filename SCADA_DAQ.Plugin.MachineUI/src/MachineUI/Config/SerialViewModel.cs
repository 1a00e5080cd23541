/*
 * Holds serial-port settings for a communication channel, with defaults of 9600 baud, 8 data bits
 * and one stop bit. Each setter raises a change notification only when it receives a different
 * value. ToString writes the settings as one line that UpdatePropertyByStr parses back into the
 * same properties. The explicit conversion produces a SerialCommConfig.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.CommConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    [Serializable, XmlRoot("SerialComm")]
    public class SerialViewModel : BaseCommViewModel
    {
        private int _BaudRate = 9600;

        private string _PortName;

        [AutoViewProperty("端口号", Icon = "SerialPort", StringType = StringType.IsComPort), Required, XmlAttribute]
        public string PortName
        {
            get { return _PortName; }
            set
            {
                if (value != _PortName)
                {
                    _PortName = value;
                    OnPropertyChanged("PortName");
                }
            }
        }

        [AutoViewProperty("波特率", Icon = "Vibrate", StringType = StringType.IsBaudRate)]
        [Required, XmlAttribute]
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

        private System.IO.Ports.Parity _Parity;
        [AutoViewProperty("校验位", Icon = "CheckboxMarkedOutline")]
        [Required, XmlAttribute]
        public System.IO.Ports.Parity Parity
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
        private int _DataBits = 8;

        [XmlIgnore]        
        public Dictionary<int, int> DataBitSrc { get; set; } = new Dictionary<int, int> { { 8, 8 }, { 7, 7 }, { 6, 6 }, { 5, 5 } };

        [AutoViewProperty("数据位", Icon = "CableData", StringType = StringType.IsLimited, OptionItemsSource = "DataBitSrc")]
        [Required, XmlAttribute]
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
        private System.IO.Ports.StopBits _StopBits = System.IO.Ports.StopBits.One;

        [AutoViewProperty("停止位", Icon = "StopCircleOutline")]
        [Required, XmlAttribute]
        public System.IO.Ports.StopBits StopBits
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

        public override string ToString()
        {
            // Example output: COM3,19200,Even,7,Two[Timeout:500 MinInterval:10 Share:True ]. The
            // space before the closing bracket matters, because the parsers in UpdatePropertyByStr
            // expect whitespace after each bracketed value.
            return $"{PortName},{BaudRate},{Parity},{DataBits},{StopBits}[Timeout:{Timeout} MinInterval:{MinInterval} Share:{ShareComm} ]";
        }

        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                // Takes the run of non-blank characters before '[' and splits it on commas. For
                // the example line that gives COM3, 19200, Even, 7 and Two, read in that order as
                // port, baud, parity, data bits and stop bits.
                var strs = Regex.Match(str, @"^\S+(?=\[)").Value.Split(',');
                var portName = strs[0];
                var baut = int.Parse(strs[1]);         
                var parity = (System.IO.Ports.Parity)Enum.Parse(typeof(System.IO.Ports.Parity), strs[2]);
                var dataBits = int.Parse(strs[3]);
                var stopBits = (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), strs[4]);
                // Timeout and MinInterval are digits followed by whitespace, so 500 and 10 for the
                // example. An empty match makes int.Parse throw.
                var timeOut = int.Parse(Regex.Match(str, @"(?<=(Timeout|T):)\d+(?=\s)").Value);
                var minInterval = int.Parse(Regex.Match(str, @"(?<=(MinInterval|MI):)\d+(?=\s)").Value);
                // The lookbehind is a character class, so it matches any single one of those
                // letters before a colon. In this format only the e of Share: qualifies, giving
                // True for the example.
                var share = bool.Parse(Regex.Match(str, @"(?<=[Share|S]:)\S+(?=\s)").Value);
                // Every value is parsed before any property is set, so a string that fails
                // anywhere leaves all settings unchanged. The exception is swallowed, and nothing
                // reports the failure.
                PortName = portName;
                BaudRate = baut;
                Parity = parity;
                DataBits = dataBits;
                StopBits = stopBits;
                Timeout = timeOut;
                MinInterval = minInterval;
                ShareComm = share;
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Copies the settings into a SerialCommConfig, sending a StopBits of None as One and
        /// passing every other value through.
        /// </summary>
        public static explicit operator SerialCommConfig(SerialViewModel viewModel)
        {
            return new SerialCommConfig()
            {
                BaudRate = viewModel.BaudRate,
                MinInterval = viewModel.MinInterval,
                DataBits = viewModel.DataBits,
                Parity = viewModel.Parity,
                PortName = viewModel.PortName,
                StopBits = viewModel.StopBits == System.IO.Ports.StopBits.None ? System.IO.Ports.StopBits.One : viewModel.StopBits,
                Timeout = viewModel.Timeout,
                ShareComm = viewModel.ShareComm,
                CanShare = viewModel.CanShare
            };
        }
    }
}
