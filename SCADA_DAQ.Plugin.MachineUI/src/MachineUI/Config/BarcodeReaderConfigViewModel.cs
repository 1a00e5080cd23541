/*
 * Holds the editable settings of one barcode reader device and converts them to and from the
 * plugin's BarcodeReaderConfig model. Create binds a new instance to the DeviceCfgViewModel root
 * and then calls Restore, which copies every field in from a model; the explicit cast builds a
 * fresh model from the current values. Load and Save instead copy by reflection between the
 * instance and the model given to the one-argument constructor. Setting LinkMachineId looks the
 * device up in DeviceCfgRoot and rebuilds VariableSource, so DeviceCfgRoot must be assigned before
 * LinkMachineId.
 */
using SCADA.CommonLib.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Text.Json.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// The decode settings serialize as the child element BarcodeReaderConfig, and DeviceCfgRoot is
    /// left out of JSON output.
    /// </summary>
    [XmlRoot("BarcodeReader")]
    public class BarcodeReaderConfigViewModel : BaseDeviceConfigViewModel
    {
        /// <summary>
        /// Assigned only by the one-argument constructor; Load and Save read and write through it.
        /// </summary>
        SCADA_DAQ.Plugin.Machine.BarcodeConfig.BarcodeReaderConfig _config;

        /// <summary>
        /// Device list and annotation groups that the LinkMachineId setter searches; while it is
        /// null, every linked id is treated as not found.
        /// </summary>
        [JsonIgnore] public DeviceCfgViewModel DeviceCfgRoot { get; set; }
        /// <summary>
        /// Starts as an empty instance so BarcodeReadConfigStr and the cast can read it before
        /// anything is assigned.
        /// </summary>
        private BarcodeDecodeConfigViewModel _BarcodeReadConfig = new BarcodeDecodeConfigViewModel();
        public BarcodeReaderConfigViewModel()
        {
            this.GroupName = "扫码枪";
        }
        public BarcodeReaderConfigViewModel(SCADA_DAQ.Plugin.Machine.BarcodeConfig.BarcodeReaderConfig decodeConfig)
        {
            _config = decodeConfig;
        }

        /// <summary>
        /// Copies the wrapped model's values onto this instance by reflection and always reports
        /// success.
        /// </summary>
        public bool Load()
        {
            ReflectionHelper.ExpCopyTo(_config, this);
            return true;
        }
        /// <summary>
        /// Reverse of Load: writes this instance's values back into the wrapped model.
        /// </summary>
        public bool Save()
        {
            ReflectionHelper.ExpCopyTo(this, _config);
            return true;
        }

        [XmlElement("BarcodeReaderConfig")]
        public BarcodeDecodeConfigViewModel BarcodeReadConfig
        {
            set
            {
                if (value != _BarcodeReadConfig)
                {
                    _BarcodeReadConfig = value;
                    // BarcodeReadConfigStr is derived from this object, so bindings to the text
                    // are refreshed too.
                    OnPropertyChanged(nameof(BarcodeReadConfig));
                    OnPropertyChanged(nameof(BarcodeReadConfigStr));
                }
            }
            get
            {
                return _BarcodeReadConfig;
            }
        }
        string _LinkMachineId;
        /// <summary>
        /// 联动的设备的设备ID
        /// </summary>
        public string LinkMachineId
        {
            set
            {
                if (value != _LinkMachineId)
                {
                    _LinkMachineId = value;
                    // A device counts only if its DeviceID matches and it is enabled; a null id
                    // skips the search.
                    var device = _LinkMachineId != null ? DeviceCfgRoot?.Devices.FirstOrDefault(t => t.DeviceID == _LinkMachineId && t.IsEnable) : null;
                    if (device != null)
                    {
                        // The device's AnnotationGroup value picks the group whose registers can
                        // receive the scanned code.
                        var annGrp = DeviceCfgRoot.AnnotationGroups?.FirstOrDefault(t => t.ID == device.AnnotationGroup);
                        if (annGrp != null)
                        {
                            // Only Barcode-type registers are offered, plus the built-in
                            // Sys_Barcode target added after them, so a found group always yields
                            // at least one choice.
                            var variables = annGrp.RegAnnotations.Where(t => t.ViewType == SCADA.Drive.RegViewType.Barcode).ToList();
                            variables.Add(new RegAnnotationExViewModel
                            {
                                Variable = "Sys_Barcode"
                            });
                            VariableSource = variables;
                        }
                        else
                            VariableSource = new List<RegAnnotationExViewModel>();
                    }
                    else
                    {
                        // No usable device: the chosen variable is cleared along with the choices.
                        LinkVariable = null;
                        VariableSource = new List<RegAnnotationExViewModel>();
                    }

                    OnPropertyChanged(nameof(LinkMachineId));
                }
            }
            get
            {
                return _LinkMachineId;
            }
        }

        /// <summary>
        /// 关联的变量:扫码枪信息设置给这个变量
        /// </summary>
        string _LinkVariable;
        /// <summary>
        /// When a machine is linked and no variable is chosen, the getter falls back to
        /// Sys_Barcode; with no machine linked it returns null whatever is stored. Example:
        /// LinkMachineId "M1" and _LinkVariable null gives "Sys_Barcode".
        /// </summary>
        public string LinkVariable
        {
            get
            {
                if (!string.IsNullOrEmpty(LinkMachineId))
                {
                    if (string.IsNullOrEmpty(_LinkVariable))
                        return "Sys_Barcode";
                    else
                        return _LinkVariable;
                }
                return null;
            }
            set
            {
                if (value != _LinkVariable)
                {
                    _LinkVariable = value;
                    OnPropertyChanged(nameof(LinkVariable));
                }
            }
        }

        private List<RegAnnotationExViewModel> _VariableSource;

        public List<RegAnnotationExViewModel> VariableSource
        {
            get => _VariableSource;
            set
            {
                if (value != _VariableSource)
                {
                    _VariableSource = value;
                    OnPropertyChanged(nameof(VariableSource));
                }
            }
        }

        /// <summary>
        /// Text form of the decode settings, produced by its ToString and parsed back by
        /// UpdatePropertyByStr.
        /// </summary>
        public string BarcodeReadConfigStr
        {
            set
            {
                // Empty text is ignored, so the existing settings stay unchanged.
                if (string.IsNullOrEmpty(value)) return;
                if (BarcodeReadConfig == null)
                    BarcodeReadConfig = new BarcodeDecodeConfigViewModel();
                // The text is applied only when it differs from the current text, which avoids a
                // re-parse and a duplicate change event.
                if (value != BarcodeReadConfigStr)
                {
                    BarcodeReadConfig?.UpdatePropertyByStr(value);
                    OnPropertyChanged(nameof(BarcodeReadConfigStr));
                }
            }
            get
            {
                return BarcodeReadConfig?.ToString();
            }
        }

        /// <summary>
        /// Instances are compared by their ToString text; two null references compare equal.
        /// </summary>
        public static bool operator ==(BarcodeReaderConfigViewModel a, BarcodeReaderConfigViewModel b)
        {
            return a?.ToString() == b?.ToString();
        }
        public static bool operator !=(BarcodeReaderConfigViewModel a, BarcodeReaderConfigViewModel b)
        {
            return a?.ToString() != b?.ToString();
        }


        /// <summary>
        /// Builds a new model from the current values rather than updating one in place.
        /// </summary>
        public static explicit operator SCADA_DAQ.Plugin.Machine.BarcodeConfig.BarcodeReaderConfig(BarcodeReaderConfigViewModel viewModel)
        {
            var config = new SCADA_DAQ.Plugin.Machine.BarcodeConfig.BarcodeReaderConfig();
            config.ComInfo = viewModel.GetCommInfo();
            config.CommWay = viewModel.CommWay;
            config.Desc = viewModel.Desc;
            config.IsEnable = viewModel.IsEnable;
            config.Simulated = viewModel.Simulated;
            config.DeviceAddress = viewModel.DeviceAddress;
            config.DeviceID = viewModel.DeviceID;
            config.DeviceType = viewModel.DeviceType;
            config.LastEditTime = viewModel.LastEditTime;
            config.PollRate = viewModel.PollRate;
            config.Protocol = viewModel.Protocol;
            config.UID = viewModel.UID;
            config.GroupName = viewModel.GroupName;
            config.LinkMachineId = viewModel.LinkMachineId;
            // Reads through the getter, so a linked machine with no chosen variable is written out
            // as Sys_Barcode.
            config.LinkVariable = viewModel.LinkVariable;
            // The decode settings are copied into a new model object holding EndChar, StartChar
            // and Filter.
            config.BarcodeReadConfig = new SCADA_DAQ.Plugin.Machine.BarcodeConfig.BarcodeDecodeConfig
            {
                EndChar = viewModel.BarcodeReadConfig.EndChar,
                StartChar = viewModel.BarcodeReadConfig.StartChar,
                Filter = viewModel.BarcodeReadConfig.Filter
            };
            return config;
        }

        public static BarcodeReaderConfigViewModel Create(DeviceCfgViewModel cfgViewModel, SCADA_DAQ.Plugin.Machine.BarcodeConfig.BarcodeReaderConfig config)
        {
            BarcodeReaderConfigViewModel barcodeReaderConfigViewModel = new BarcodeReaderConfigViewModel();
            // Assigned before Restore, because restoring LinkMachineId needs the root to find the
            // device.
            barcodeReaderConfigViewModel.DeviceCfgRoot = cfgViewModel;
            barcodeReaderConfigViewModel.Restore(config);
            return barcodeReaderConfigViewModel;
        }

        public void Restore(SCADA_DAQ.Plugin.Machine.BarcodeConfig.BarcodeReaderConfig config)
        {
            // A null model leaves the instance as it is.
            if (config == null)
                return;
            this.ComInfo = BaseCommViewModel.Create(config.ComInfo);
            this.CommWay = config.CommWay;
            this.Desc = config.Desc;
            this.IsEnable = config.IsEnable;
            this.Simulated = config.Simulated;
            this.DeviceAddress = config.DeviceAddress;
            this.DeviceID = config.DeviceID;
            this.DeviceType = config.DeviceType;
            this.LastEditTime = config.LastEditTime;
            this.PollRate = config.PollRate;
            this.Protocol = config.Protocol;
            this.UID = config.UID;
            this.GroupName = config.GroupName;
            // Must precede LinkVariable: when the machine is not found this setter clears
            // LinkVariable, and the next line then puts the stored value back.
            this.LinkMachineId = config.LinkMachineId;
            this.LinkVariable = config.LinkVariable;
            this.BarcodeReadConfig = new BarcodeDecodeConfigViewModel
            {
                EndChar = config.BarcodeReadConfig.EndChar,
                StartChar = config.BarcodeReadConfig.StartChar,
                Filter = config.BarcodeReadConfig.Filter
            };
            // Cleared after all assignments so the restored item starts as an existing, unmodified
            // entry.
            IsNewItem = false;
            ComInfo = BaseCommViewModel.Create(config.ComInfo);
            IsModified = false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Compares identity, device and polling fields, then the text of ComInfo and of the decode
        /// settings; LinkMachineId, LinkVariable, Protocol and LastEditTime take no part.
        /// </summary>
        public override bool Equals(object otherBarcodeReader)
        {
            if (otherBarcodeReader == null) return false;
            BarcodeReaderConfigViewModel barcodeReader = otherBarcodeReader as BarcodeReaderConfigViewModel;
            if (barcodeReader == null) return false;
            if (UID == barcodeReader.UID &&
                GroupName == barcodeReader.GroupName &&
                DeviceID == barcodeReader.DeviceID &&
                DeviceAddress == barcodeReader.DeviceAddress &&
                DeviceType == barcodeReader.DeviceType &&
                PollRate == barcodeReader.PollRate &&
                Desc == barcodeReader.Desc &&
                IsEnable == barcodeReader.IsEnable &&
                Simulated == barcodeReader.Simulated &&
                CommWay == barcodeReader.CommWay)
            {
                if (ComInfo?.ToString() == barcodeReader.ComInfo?.ToString())
                {
                    if (BarcodeReadConfig?.ToString() == barcodeReader.BarcodeReadConfig?.ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
