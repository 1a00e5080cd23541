/*
 * Edits serial-port transmit parameters and converts them to and from SerialTransmitConfig. The
 * values round-trip through a comma-separated text form: ToString writes port, baud rate, parity,
 * data bits, stop bits and a T: timeout, and UpdatePropertyByStr parses the same layout back.
 * Create builds the view model from a config, and the explicit operator builds a config from the
 * view model.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using System.Xml.Serialization;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.DataTransmit;

namespace SCADA_DAQ.Plugin.MachineUI.DataTransmit
{
    public class SerialTransmitComViewModel : BaseTransmitComViewModel
    {
        private string _PortName;
        /// <summary>
        /// Defaults are 9600 baud, 8 data bits and one stop bit; Parity starts at the enum's zero
        /// value, Parity.None.
        /// </summary>
        private int _BaudRate = 9600;
        private Parity _Parity;
        private int _DataBits = 8;
        private StopBits _StopBits = StopBits.One;

        [AutoViewProperty("端口号", Icon = "SerialPort", StringType = StringType.IsComPort)]
        [Required]
        [XmlAttribute]
        public string PortName
        {
            get { return _PortName; }
            set
            {
                if (value != _PortName)
                {
                    _PortName = value;
                    OnPropertyChanged(nameof(PortName));
                }
            }
        }

        [AutoViewProperty("波特率", Icon = "Vibrate", StringType = StringType.IsLimited)]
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
                    OnPropertyChanged(nameof(BaudRate));
                }
            }
        }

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
                    OnPropertyChanged(nameof(Parity));
                }
            }
        }

        [AutoViewProperty("数据位", Icon = "CableData", OptionItemsSource = nameof(DataBitSrc), StringType = StringType.IsLimited,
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
                    OnPropertyChanged(nameof(DataBits));
                }
            }
        }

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
                    OnPropertyChanged(nameof(StopBits));
                }
            }
        }

        /// <summary>
        /// Option source for the DataBits picker: keys 8 down to 5 are both shown and stored, since
        /// DataBits uses Key for display and for value.
        /// </summary>
        [XmlIgnore] public Dictionary<int, int> DataBitSrc { get; set; } = new Dictionary<int, int>()
        {
            {8, 8}, {7, 7}, {6, 6}, {5, 5}
        };

        public override string ToString()
        {
            // Example: COM3, 9600, None, 8, One and a Timeout of 1000 give
            // "COM3,9600,None,8,One,T:1000 ". The trailing space is what the timeout pattern in
            // UpdatePropertyByStr looks ahead for.
            return $"{PortName},{BaudRate},{Parity},{DataBits},{StopBits},T:{Timeout} ";
        }

        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                // The first five comma-separated pieces are read by position, so they must follow
                // ToString's order; Enum.Parse accepts names such as None or One.
                var strArr = str.Split(',');
                string portName = strArr[0];
                int baudRate = int.Parse(strArr[1]);
                Parity parity = (Parity) System.Enum.Parse(typeof(Parity), strArr[2]);
                int dataBits = int.Parse(strArr[3]);
                StopBits stopBits = (StopBits) System.Enum.Parse(typeof(StopBits), strArr[4]);
                // The timeout is the digit run after the T: marker up to whitespace; without the
                // trailing space the match is empty and int.Parse throws.
                int timeout = int.Parse(Regex.Match(str, @"(?<=[Timeout|T]:)\d+(?=\s)").Value);
                // All six values are parsed before any property is set. Any failure, including a
                // null or too-short string, therefore leaves the object unchanged, and the
                // exception is swallowed.
                PortName = portName;
                BaudRate = baudRate;
                Parity = parity;
                DataBits = dataBits;
                StopBits = stopBits;
                Timeout = timeout;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Copies all six settings, including the inherited Timeout, from the saved config.
        /// </summary>
        public static BaseTransmitComViewModel Create(SerialTransmitConfig serial)
        {
            return new SerialTransmitComViewModel()
            {
                BaudRate = serial.BaudRate,
                Timeout = serial.Timeout,
                DataBits = serial.DataBits,
                StopBits = serial.StopBits,
                PortName = serial.PortName,
                Parity = serial.Parity
            };
        }

        public static explicit operator SerialTransmitConfig(SerialTransmitComViewModel viewModel)
        {
            var config = new SerialTransmitConfig()
            {
                BaudRate = viewModel.BaudRate,
                DataBits = viewModel.DataBits,
                Parity = viewModel.Parity,
                PortName = viewModel.PortName,
            };
            // A zero StopBits, which is StopBits.None, is written to the config as One.
            config.StopBits = viewModel.StopBits == 0 ? StopBits.One : viewModel.StopBits;
            config.Timeout = viewModel.Timeout;
            return config;
        }
    }
}
