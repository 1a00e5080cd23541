/*
 * Holds one device entry of the test tool as a bindable model. Each setter compares the new value
 * with the stored one and raises a change notification only when they differ. The AutoViewProperty
 * attributes give each property a label and icon, and where set an option list or a command for a
 * generated editor. Setting Protocol is the only setter that also changes another property: it
 * rebuilds CommWays, the option list the CommType editor reads through OptionItemsSource, from the
 * communication types registered in DeviceHelper. UID, CommType, CommWays and Description are left
 * out of JSON, while CommWay, DeviceType and the other plain values are serialized.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.ScadaTestTool
{
    /// <summary>
    /// 此设备非设备配置信息
    /// </summary>
    public class DeviceModel : ObservableObject
    {
        /// <summary>
        /// UID
        /// </summary>
        [JsonIgnore]
        public string UID { get => _UID; set { if (value != _UID) { _UID = value; OnPropertyChanged(nameof(UID)); } } }
        /// <summary>
        /// Each new instance starts with a fresh GUID string. Because UID is excluded from JSON, a
        /// deserialized model also gets a new GUID.
        /// </summary>
        private string _UID = Guid.NewGuid().ToString();
        private int _AnnotationGroup;

        public int AnnotationGroup
        {
            get { return _AnnotationGroup; }
            set { if (value != _AnnotationGroup) { _AnnotationGroup = value; OnPropertyChanged(nameof(AnnotationGroup)); } }
        }

        private string _DeviceID;

        public string DeviceID
        {
            get { return _DeviceID; }
            set { if (value != _DeviceID) { _DeviceID = value; OnPropertyChanged(nameof(DeviceID)); } }
        }

        private Type _DeviceType;
        /// <summary>
        /// Required for validation; the editor shows it as the communication protocol.
        /// </summary>
        [AutoViewProperty("通信协议", StringType = StringType.None, Icon = "Material.LanConnect")]
        [Required()]
        public Type DeviceType
        {
            get { return _DeviceType; }
            set { if (value != _DeviceType) { _DeviceType = value; OnPropertyChanged(nameof(DeviceType)); } }
        }

        private string _Protocl;

        /// <summary>
        /// Compared against full type names, so it is expected to hold a type's FullName.
        /// </summary>
        public string Protocol
        {
            get { return _Protocl; }
            set
            {
                if (value != _Protocl)
                {
                    _Protocl = value;
                    // A null value is still stored, but the return skips the notification, so
                    // CommWays keeps the list built for the previous protocol.
                    if (value == null) return;
                    // For the OPC UA device type, CommWays is narrowed to the OpcUaComm entry; if
                    // DeviceHelper has not registered that type, the list is empty.
                    if (value == typeof(SCADA.OpcUa.OpcUaDevice).FullName)
                    {
                        // The filtered types are passed to DeviceHelper.GetTypeDesc, which builds
                        // the ClassInfo list the editor shows.
                        CommWays = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t == typeof(SCADA.Comm.OpcUaComm)).ToList());
                    }
                    else if (value == typeof(SCADA.OpcDa.OpcDaDevice).FullName)
                    {
                        CommWays = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t == typeof(SCADA.Comm.OpcDaComm)).ToList());
                    }
                    else
                    {
                        // Every other protocol, whether or not its name starts with this prefix,
                        // gets all registered comm types except OpcUaComm and OpcDaComm.
                        if (value.StartsWith("SCADA.Drive.Mitsubishi.FX.FX"))
                        {
                            CommWays = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t != typeof(SCADA.Comm.OpcUaComm) && t != typeof(SCADA.Comm.OpcDaComm)).ToList());
                        }
                        else
                            CommWays = DeviceHelper.GetTypeDesc(DeviceHelper.GetInstance().CommWays.Values.Where(t => t != typeof(SCADA.Comm.OpcUaComm) && t != typeof(SCADA.Comm.OpcDaComm)).ToList());
                    }
                    // Raised after CommWays has been replaced, so a listener on Protocol already
                    // sees the new option list.
                    OnPropertyChanged(nameof(Protocol));
                }
            }
        }

        /// <summary>
        /// Edited as a selection over CommWays: each item's Name is shown and its ClassType becomes
        /// the value. CommType therefore holds a Type taken from the list that Protocol produced,
        /// and CommWayTipCommand is attached to this editor.
        /// </summary>
        [AutoViewProperty("通信方式", OptionItemsSource = nameof(CommWays), DisplayMemberPath = nameof(ClassInfo.Name), SelectedValuePath = nameof(ClassInfo.ClassType), StringType = StringType.None, CommandBindingPath = nameof(CommWayTipCommand), Icon = "Material.OrderNumericAscending")]
        [Required()]
        [JsonIgnore]
        public Type CommType
        {
            get { return _CommType; }
            set { if (value != _CommType) { _CommType = value; OnPropertyChanged(nameof(CommType)); } }
        }
        private Type _CommType;
        /// <summary>
        /// Plain auto-property with no change notification; unlike CommType it is written to JSON.
        /// </summary>
        public string CommWay { get; set; }
        /// <summary>
        /// 监听地址
        /// </summary>
        [AutoViewProperty("监听地址", CommandBindingPath = nameof(ShowRegInfo), Icon = "Material.Grid")]
        public string ListenReg { get => _ListenReg; set { if (value != _ListenReg) { _ListenReg = value; OnPropertyChanged(nameof(ListenReg)); } } }
        private string _ListenReg = "";

        public ICommand ShowRegInfo
        {
            get { return _ShowRegInfo; }
            set { if (value != _ShowRegInfo) { _ShowRegInfo = value; OnPropertyChanged(nameof(ShowRegInfo)); } }
        }

        /// <summary>
        /// 设备地址
        /// </summary>
        [AutoViewProperty("设备地址", Icon = "Material.MapMarkerOutline")]
        [Required()]
        public string DeviceAddress
        {
            get { return _DeviceAddress; }
            set { if (value != _DeviceAddress) { _DeviceAddress = value; OnPropertyChanged(nameof(DeviceAddress)); } }
        }
        /// <summary>
        /// Defaults to "1" and is marked Required.
        /// </summary>
        private string _DeviceAddress = "1";
        /// <summary>
        /// 轮询周期
        /// </summary>
        [AutoViewProperty("轮询周期", Icon = "Material.TimerSand")]
        [Range(0, 1000000)]
        public int PollRate
        {
            get { return _PollRate; }
            set { if (value != _PollRate) { _PollRate = value; OnPropertyChanged(nameof(PollRate)); } }
        }
        private int _PollRate = 100;

        /// <summary>
        /// 备注
        /// </summary>
        [AutoViewProperty("备注", Icon = "Material.CommentBookmarkOutline")]
        public string Remark
        {
            get { return _Remark; }
            set { if (value != _Remark) { _Remark = value; OnPropertyChanged(nameof(Remark)); } }
        }
        private string _Remark;

        /// <summary>
        /// 协议描述
        /// </summary>
        [AutoViewProperty("协议描述", Icon = "Material.CommentAlertOutline")]
        [JsonIgnore]
        [System.ComponentModel.ReadOnly(true)]
        public string Description
        {
            get { return _Description; }
            set { if (value != _Description) { _Description = value; OnPropertyChanged(nameof(Description)); } }
        }
        private string _Description;
        /// <summary>
        /// Plain property without change notification; it is serialized with the model.
        /// </summary>
        public Config.BaseCommViewModel CommInfo { get; set; }
        [JsonIgnore]
        public List<ClassInfo> CommWays
        {
            get { return _CommWays; }
            set { if (value != _CommWays) { _CommWays = value; OnPropertyChanged(nameof(CommWays)); } }
        }
        private List<ClassInfo> _CommWays;
        private ICommand _ShowRegInfo;

        /// <summary>
        /// Assigned from outside and bound as the command of the CommType editor through
        /// CommandBindingPath.
        /// </summary>
        public ICommand CommWayTipCommand
        {
            get { return _CommWayTipCommand; }
            set { if (value != _CommWayTipCommand) { _CommWayTipCommand = value; OnPropertyChanged(nameof(CommWayTipCommand)); } }
        }
        private ICommand _CommWayTipCommand;
    }
}
