/*
 * Holds one device's settings in editable form with change notification, and maps them to and from
 * the Machine.Config.DeviceConfig record. Create makes a new instance and fills it through
 * Restore. Restore copies the record's fields, builds a communication view model and clears the
 * new, deleted and modified flags. The explicit conversion goes the other way for saving. Equals
 * compares the stored fields so callers can tell whether an edit changed anything.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Serialization;
using static SCADA_DAQ.Plugin.Machine.DeviceHelper;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    [Serializable]
    public class DeviceConfigViewModel : BaseDeviceConfigViewModel
    {
        /// <summary>
        /// Display-only text. It is ignored by XML and JSON serialization and is left out of Equals
        /// and of both conversions.
        /// </summary>
        private string _ProtocolDesc;
        [XmlIgnore]
        [JsonIgnore]
        public string ProtocolDisplayName
        {
            get => _ProtocolDesc; set
            {
                if (value != _ProtocolDesc)
                {
                    _ProtocolDesc = value;
                    OnPropertyChanged(nameof(ProtocolDisplayName));
                }
            }
        }

        /// <summary>
        /// Nullable here, but the conversion writes null as 0 through GetValueOrDefault.
        /// </summary>
        private int? _AnnotationGroup;

        public int? AnnotationGroup
        {
            get => _AnnotationGroup; set
            {
                if (value != _AnnotationGroup)
                {
                    _AnnotationGroup = value;
                    OnPropertyChanged(nameof(AnnotationGroup));
                }
            }
        }

        private string _ListenReg;

        [SCADA.CommonLib.AutoViewProperty("监听地址", Icon = "Material.Grid")]
        [XmlAttribute]
        public string ListenReg
        {
            get => _ListenReg; set
            {
                if (value != _ListenReg)
                {
                    _ListenReg = value;
                    OnPropertyChanged(nameof(ListenReg));
                }
            }
        }

        private string _HeartHeatReg = null;

        /// <summary>
        /// The getter turns a null backing value into an empty string, but the setter compares
        /// against the raw field. So assigning "" while the field is null still stores it and
        /// raises a change.
        /// </summary>
        [SCADA.CommonLib.AutoViewProperty("心跳地址", Icon = "FlashOutline")]
        [XmlAttribute]
        public string HeartHeatReg { get => _HeartHeatReg ?? ""; set { if (value != _HeartHeatReg) { _HeartHeatReg = value; OnPropertyChanged(nameof(HeartHeatReg)); } } }
        /// <summary>
        /// Skipped by JSON and not compared in Equals. Restore does not copy it and the conversion
        /// does not write it, so it exists only on this object.
        /// </summary>
        private bool _IsBaseDevice = false;
        /// <summary>
        /// 是否是基础特征表,基础特征表拥有唯一性，如果有表为基础特征表，则不能重复设置
        /// </summary>
        [JsonIgnore]
        [SCADA.CommonLib.ModifyIgnore]
        public bool IsBaseDevice { get => _IsBaseDevice; set { if (value != _IsBaseDevice) { _IsBaseDevice = value; OnPropertyChanged(nameof(IsBaseDevice)); } } }

        /// <summary>
        /// ComInfo is compared through its ToString text, so two null ComInfo values match, as do
        /// different objects with equal text. ProtocolDisplayName, IsBaseDevice, Protocol,
        /// LastEditTime and MemonryDefaultValue are not compared.
        /// </summary>
        public bool Equals(DeviceConfigViewModel other)
        {
            if (other == null)
                return false;

            if (UID == other.UID &&
                GroupName == other.GroupName &&
                DeviceID == other.DeviceID &&
                DeviceAddress == other.DeviceAddress &&
                DeviceType == other.DeviceType &&
                AnnotationGroup == other.AnnotationGroup &&
                ListenReg == other.ListenReg &&
                HeartHeatReg == other.HeartHeatReg &&
                PollRate == other.PollRate &&
                Desc == other.Desc &&
                IsEnable == other.IsEnable &&
                Simulated == other.Simulated &&
                CommWay == other.CommWay &&
                ComInfo?.ToString() == other.ComInfo?.ToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ComInfo is taken from GetCommInfo, not from the view model object itself.
        /// MemonryDefaultValue is copied into a new dictionary, so later edits to the view model's
        /// dictionary leave the record unchanged.
        /// </summary>
        public static explicit operator Machine.Config.DeviceConfig(DeviceConfigViewModel viewModel)
        {
            return new Machine.Config.DeviceConfig()
            {
                GroupName = viewModel.GroupName,
                AnnotationGroup = viewModel.AnnotationGroup.GetValueOrDefault(),
                ComInfo = viewModel.GetCommInfo(),
                CommWay = viewModel.CommWay,
                Desc = viewModel.Desc,
                IsEnable = viewModel.IsEnable,
                Simulated = viewModel.Simulated,
                DeviceAddress = viewModel.DeviceAddress,
                DeviceID = viewModel.DeviceID,
                DeviceType = viewModel.DeviceType,
                HeartHeatReg = viewModel.HeartHeatReg,
                LastEditTime = viewModel.LastEditTime,
                ListenReg = viewModel.ListenReg,
                PollRate = viewModel.PollRate,
                Protocol = viewModel.Protocol,
                MemonryDefaultValue = viewModel.MemonryDefaultValue?.ToDictionary(t => t.Key, t => t.Value),
                UID = viewModel.UID,
            };
        }
        /// <summary>
        /// With a null config the new instance keeps its default values, because Restore does
        /// nothing in that case.
        /// </summary>
        public static DeviceConfigViewModel Create(Machine.Config.DeviceConfig config)
        {
            DeviceConfigViewModel viewmodel = new DeviceConfigViewModel();
            viewmodel.Restore(config);
            return viewmodel;
        }

        public void Restore(Machine.Config.DeviceConfig config)
        {
            if (config != null)
            {
                GroupName = config.GroupName;
                AnnotationGroup = config.AnnotationGroup;
                ComInfo = BaseCommViewModel.Create(config.ComInfo);
                CommWay = config.CommWay;
                Desc = config.Desc;
                IsEnable = config.IsEnable;
                Simulated = config.Simulated;
                DeviceAddress = config.DeviceAddress;
                DeviceID = config.DeviceID;
                DeviceType = config.DeviceType;
                HeartHeatReg = config.HeartHeatReg;
                LastEditTime = config.LastEditTime;
                ListenReg = config.ListenReg;
                PollRate = config.PollRate;
                Protocol = config.Protocol;
                // A null dictionary stays null; otherwise a new dictionary is built, so edits here
                // don't touch the record's own dictionary.
                MemonryDefaultValue = config.MemonryDefaultValue?.ToDictionary(t => t.Key, t => t.Value);
                UID = config.UID;

                // These are cleared last, after all fields are set, so the restored values count
                // as the saved state and not as a new or edited item.
                IsDeleted = false;
                IsNewItem = false;
                IsModified = false;
            }
        }
    }
}
