/*
 * Observable settings record for one inverter recipe: a recipe name, an inverter model and the
 * serial-port settings (port, baud rate, data bits, parity, stop bits). Each setter goes through
 * Set with its property name, so bound views refresh. The AutoViewProperty attributes tell the
 * generated form how to label, render and restrict each field. The model and data-bit fields draw
 * their choices from the two source collections declared here.
 */
using SCADA.CommonLib;
using System.Collections.Generic;
using System.IO.Ports;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.InverterTool
{
    public class InverterConfigModel : ObservableObject
    {
        private string _ConfigName;
        [AutoViewProperty("配方名称", StringType = StringType.IsLimited, Icon = "FormTextbox")]
        public string ConfigName
        {
            get => _ConfigName;
            set => Set(ref _ConfigName, value, nameof(ConfigName));
        }

        private string _InverterModel;
        /// <summary>
        /// The editor lists InverterModelSrc entries, shows each Value and stores its Key, so this
        /// property holds a key such as "Inovance", not the display text.
        /// </summary>
        [AutoViewProperty("变频器型号", StringType = StringType.IsLimited, OptionItemsSource = nameof(InverterModelSrc), DisplayMemberPath = "Value", SelectedValuePath = "Key")]
        public string InverterModel
        {
            get => _InverterModel;
            set => Set(ref _InverterModel, value, nameof(InverterModel));
        }

        /// <summary>
        /// Key-to-display-name table for the inverter model picker; adding a supported model means
        /// adding an entry here.
        /// </summary>
        public Dictionary<string, string> InverterModelSrc { get; set; } = new Dictionary<string, string>()
        {
            {"Inovance","汇川(Inovance)" }
        };

        private string _ComPort;

        [AutoViewProperty("端口号", Icon = "SerialPort", StringType = StringType.IsComPort)]
        public string ComPort
        {
            get => _ComPort;
            set => Set(ref _ComPort, value, nameof(ComPort));
        }

        /// <summary>
        /// Choices offered for DataBits; the default of 8 is one of them.
        /// </summary>
        private List<int> _DataBitsSrc = new List<int>() { 5, 6, 7, 8 };
        public List<int> DataBitsSrc
        {
            get => _DataBitsSrc;
            set => Set(ref _DataBitsSrc, value, nameof(DataBitsSrc));
        }

        /// <summary>
        /// Has no initializer, so it reads 0 until a value is assigned.
        /// </summary>
        private int _BaundRate;
        [AutoViewProperty("波特率", Icon = "Vibrate", StringType = StringType.IsBaudRate)]
        public int BaundRate
        {
            get => _BaundRate;
            set => Set(ref _BaundRate, value, nameof(BaundRate));
        }

        private int _DataBits = 8;
        [AutoViewProperty("数据位", Icon = "CableData", StringType = StringType.IsLimited, OptionItemsSource = nameof(DataBitsSrc))]
        public int DataBits
        {
            get => _DataBits;
            set => Set(ref _DataBits, value, nameof(DataBits));
        }

        /// <summary>
        /// Defaults to Parity.None, the enum's zero value.
        /// </summary>
        private Parity _Parity;
        /// <summary>
        /// 校验位
        /// </summary>
        [AutoViewProperty("检验位", Icon = "CheckboxMarkedOutline")]
        public Parity Parity
        {
            get => _Parity;
            set => Set(ref _Parity, value, nameof(Parity));
        }

        /// <summary>
        /// Set explicitly to One, because the enum's zero value is StopBits.None.
        /// </summary>
        private StopBits _StopBits = StopBits.One;
        [AutoViewProperty("停止位", Icon = "StopCircleOutline")]
        public StopBits StopBits
        {
            get => _StopBits;
            set => Set(ref _StopBits, value, nameof(StopBits));
        }
    }
}
