/*
 * Holds one link from a UI field to a device register: a machine id, a variable chosen from that
 * machine's registers, and a LinkProperty, plus read-only display fields filled from the chosen
 * register. Setting MachineSource or MachineId calls UpdateRegSource. It picks the device, asks
 * the static GetDeviceRegs for that device's merged register dictionary, and refreshes the display
 * fields through UpdateRegInfo. Setting Variable refreshes those fields directly. ToString writes
 * the link as dot-separated text, and UpdatePropertyByStr reads it back, assigning the machine
 * before the variable.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SCADA;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.Drive;
using SCADA.OpcDa;
using SCADA_DAQ.Plugin.Machine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// 寄存器关联视图模型
    /// </summary>
    public class LinkRegViewModel: ObservableObject
    {
        private List<DeviceConfigViewModel> _MachineSource;
        /// <summary>
        /// 关联设备列表
        /// </summary>
        public List<DeviceConfigViewModel> MachineSource
        {
            get
            {
                return _MachineSource;
            }
            set
            {
                if (value != _MachineSource)
                {
                    _MachineSource = value;
                    OnPropertyChanged(nameof(MachineSource));
                    // Runs after the notification, so the register dictionary and display fields
                    // are recomputed against the list just assigned.
                    UpdateRegSource();
                }
            }
        }
        private List<DeviceConfigViewModel> _SelectMachineSource;
        /// <summary>
        /// 可供选择设备列表
        /// </summary>
        public List<DeviceConfigViewModel> SelectMachineSource
        {
            get
            {
                return _SelectMachineSource;
            }
            set
            {
                if (value != _SelectMachineSource)
                {
                    _SelectMachineSource = value;
                    OnPropertyChanged(nameof(SelectMachineSource));
                }
            }
        }

        /// <summary>
        /// Annotation groups keyed by the group number in DeviceConfigViewModel.AnnotationGroup;
        /// GetDeviceRegs reads it to attach annotations and to add resident-memory variables.
        /// </summary>
        public Dictionary<int,AnnotationGroupViewModel> AnnotationSource { get; set; }=new Dictionary<int, AnnotationGroupViewModel>();

        /// <summary>
        /// 所选设备的寄存器字典
        /// </summary>
        private Dictionary<string, RegInfo> RegSourceDic
        {
            get
            {
                return _RegSource;
            }
            set
            {
                if (value != _RegSource)
                {
                    _RegSource = value;
                    // Derives the option list bound to Variable from the dictionary's annotations,
                    // and a null dictionary gives a null list; RegSource has no notifying setter
                    // of its own, so its change is raised here.
                    RegSource = RegSourceDic?.Values.Select(t => t.Comment).ToList();
                    OnPropertyChanged(nameof(RegSourceDic));
                    OnPropertyChanged(nameof(RegSource));
                }
            }
        }
        /// <summary>
        /// 所选设备的寄存器列表
        /// </summary>
        public List<RegAnnotation> RegSource { get; set; }
        private Dictionary<string, RegInfo> _RegSource;

        /// <summary>
        /// Holds the entries of the current register dictionary whose annotation variable differs
        /// from its register name, keyed by variable name; UpdateRegInfo falls back to it when the
        /// variable is not a key of RegSourceDic.
        /// </summary>
        private Dictionary<string, RegInfo> UserDefineRegs { get; set; }=new Dictionary<string, RegInfo>();

        private string _MachineId;
        /// <summary>
        /// 关联设备编号
        /// </summary>
        [AutoViewProperty("设备", OptionItemsSource = nameof(SelectMachineSource), DisplayMemberPath = nameof(DeviceConfigViewModel.DeviceID), SelectedValuePath = nameof(DeviceConfigViewModel.DeviceID), StringType = StringType.IsLimited, Icon = "GateXnor", DisplayIndex = -5)]
        public string MachineId
        {
           get
            {
                return _MachineId;
            }
            set
            {
                if (value != _MachineId)
                {
                    _MachineId = value;
                    OnPropertyChanged(nameof(MachineId));
                    UpdateRegSource();
                }
            }
        }
        /// <summary>
        /// 父级设备编号
        /// </summary>
        public string ParentMachineId { get; set; }

        /// <summary>
        /// 是否允许从界面选择设备
        /// </summary>
        public bool CanSelectMachine { get; set; } = true;
        /// <summary>
        /// 获取实际的设备编号
        /// </summary>
        /// <returns></returns>
        public string GetRealMachineId()
        {
            // An empty id or the literal "this" refers to the parent device; e.g. MachineId "this"
            // with ParentMachineId "M1" yields "M1".
            if(string.IsNullOrEmpty(MachineId)||MachineId=="this")
            {
                return ParentMachineId;
            }
            return MachineId;
        }

        /// <summary>
        /// 设备协议缓存
        /// </summary>
        static Dictionary<string, BaseDevice> deviceBuffer = new Dictionary<string, BaseDevice>();
        /// <summary>
        /// 根据设备获取对应的寄存器信息列表，频繁操作时不要使用该方法
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static Dictionary<string, RegInfo> GetDeviceRegs(Dictionary<int, AnnotationGroupViewModel> AnnotationSource, DeviceConfigViewModel device,out BaseDevice protocol)
        {
            // One protocol object per protocol name is created on first use and kept in the static
            // cache shared by every instance; its driver type comes from DeviceHelper's PlcDrives
            // map and is built with the arguments (null, "0").
            if (!deviceBuffer.TryGetValue(device.Protocol, out protocol))
            {
                protocol = Activator.CreateInstance(DeviceHelper.GetInstance().PlcDrives[device.Protocol], new object[] { null, "0" }) as BaseDevice;
                deviceBuffer[device.Protocol] = protocol;
            }
            Dictionary<string,RegInfo> registers = null;
            // A device-specific ListenReg string selects the register set through the protocol;
            // otherwise the protocol's default ListenReg dictionary is used.
            if (string.IsNullOrEmpty(device.ListenReg)== false)
            {
                registers = protocol.GetRegisters(device.ListenReg);
            }
            else
            {
                registers = protocol.ListenReg;
            }
            // A device without an annotation group takes the no-group branch.
            if (AnnotationSource != null && device.AnnotationGroup.HasValue && AnnotationSource.TryGetValue(device.AnnotationGroup.Value, out var group))
            {
                var temp = group.RegAnnotations;
                Dictionary<string, RegInfo> userDefineRegs = new Dictionary<string, RegInfo>();
                // The foreach casts each annotation to RegAnnotationExViewModel, so an element of
                // any other type throws InvalidCastException.
                foreach (RegAnnotationExViewModel item in temp)
                {
                    // Resident-memory variables have no protocol register, so a new RegInfo named
                    // after the variable is built; Add throws if two such annotations share a
                    // variable name.
                    if(item.RegKind== RegKind.Holding_Register_residentMemory || item.RegKind == RegKind.Input_Resistor_residentMemory)
                    {
                        RegInfo regInfo = new RegInfo
                        {
                            RegName = item.Variable,
                            RegKind=item.RegKind,
                            Comment = new RegAnnotation()
                        };
                        regInfo.Comment.Annotation = item.Annotation;
                        regInfo.Comment.Variable = item.Variable;
                        userDefineRegs.Add(item.Variable, regInfo);
                    }
                    else if (registers.TryGetValue(item.RegName, out var reg))
                    {
                        // Other annotations are attached to the protocol register of the same
                        // name, changing that RegInfo object itself; names not in the register set
                        // are skipped.
                        reg.Comment = (RegAnnotationEx)item;
                    }
                }
                // Duplicate keys resolve by source order, because the lookup keeps the first
                // value: a system register wins over a resident-memory variable, which wins over a
                // protocol register. E.g. key "A" in both SystemReg and registers returns the
                // SystemReg entry.
                return protocol.SystemReg.Concat(userDefineRegs.Concat(registers)).ToLookup(t => t.Key).ToDictionary(t => t.Key, t => t.First().Value);
            }
            else
            {
                Dictionary<string, RegInfo> userDefineRegs = new Dictionary<string, RegInfo>();
                foreach (var item in registers.Values)
                {
                    // Without a group, resident-memory entries already in the register set are
                    // copied under their annotation's variable name, with RegName set to that
                    // variable.
                    if (item.RegKind == RegKind.Holding_Register_residentMemory || item.RegKind == RegKind.Input_Resistor_residentMemory)
                    {
                        RegInfo regInfo = new RegInfo
                        {
                            RegName = item.Comment.Variable,
                            RegKind = item.RegKind,
                            Comment = new RegAnnotation()
                        };
                        regInfo.Comment.Annotation = item.Comment.Annotation;
                        regInfo.Comment.Variable = item.Comment.Variable;
                        userDefineRegs.Add(item.Comment.Variable, regInfo);
                    }
                    else
                    {
                        if(registers.TryGetValue(item.RegName,out var reg))
                        {
                            reg.Comment = item.Comment;
                        }
                    }
                }
                // Merged with the same precedence as the group branch.
                return protocol.SystemReg.Concat(userDefineRegs.Concat(registers)).ToLookup(t => t.Key).ToDictionary(t => t.Key, t => t.First().Value);
            }
        }
        /// <summary>
        /// 更新关联寄存器信息的列表
        /// </summary>
        public void UpdateRegSource()
        {
            // Nothing can be resolved until the device list is assigned; MachineId changes before
            // that are only stored.
            if (MachineSource == null)
            {
                return;
            }
            // The selectable list is built once, on first need, and later MachineSource or
            // MachineId changes do not reorder it; when CanSelectMachine is false it is not built
            // here and the caller's list is used.
            if (CanSelectMachine&&SelectMachineSource == null)
            {
                if (string.IsNullOrEmpty(_MachineId))
                {
                    SelectMachineSource = MachineSource.ToList();
                }
                else
                {
                    // OrderBy is stable, so the current device (key -1) moves to the front and the
                    // rest keep their order; e.g. [A, B, C] with MachineId "B" becomes [B, A, C].
                    SelectMachineSource = MachineSource.OrderBy(t => { return t.DeviceID == _MachineId ? -1 : 1; }).ToList();
                }

            }
            // Matching on the resolved id lets an empty or "this" MachineId find the parent
            // device.
            var machine = SelectMachineSource.FirstOrDefault(t => t.DeviceID == GetRealMachineId());
            if (machine != null)
            {

                RegSourceDic = GetDeviceRegs(AnnotationSource, machine,out var protocol);
                // Rebuilt from the new dictionary on each device change; ToDictionary throws if
                // two such entries share a variable name.
                UserDefineRegs = RegSourceDic.Values.Where(t => t.Comment.RegName != t.Comment.Variable).ToDictionary(t => t.Comment.Variable, t => t);
                UpdateRegInfo();
            }
            else
            {
                // No matching device clears the register dictionary and option list, while the
                // display fields keep their previous values.
                RegSourceDic = null;
            }
        }

        /// <summary>
        /// 每次RegSourceDic更新后，将对应的变量更新。每次Variable更新后，更新寄存器信息
        /// </summary>
        private void UpdateRegInfo()
        {
            // Called from UpdateRegSource and from the Variable setter; change notifications for
            // the display fields are raised only by the Variable setter, after this returns.
            if (Variable == null||RegSourceDic == null)
            {
                return;
            }
            // The variable is tried first as a key of the register dictionary, then as a variable
            // name in UserDefineRegs.
            if(RegSourceDic.TryGetValue(_Variable,out var regInfo)||UserDefineRegs.TryGetValue(_Variable, out regInfo))
            {
                RegName= regInfo.RegName;
                Desc= regInfo.Comment.Annotation;
                // ViewType, Scale and Offset are turned into text by string interpolation for the
                // read-only display.
                DataType = $"{regInfo.Comment.ViewType}";
                Unit = regInfo.Comment.Unit;
                Scale = $"{regInfo.Comment.Scale}";
                Offset = $"{regInfo.Comment.Offset}";
            }
            else
            {
                // An unknown variable is cleared. Assigning "" re-enters this method through the
                // setter; if "" is not found either, that pass assigns "" again, which the setter
                // ignores as unchanged, so the recursion stops after one level.
                Variable = "";
                RegName = "";
                Desc = "";
                DataType = "";
                Unit = "";
                Scale = "";
                Offset = "";
            }
        }
        private string _Variable;
        /// <summary>
        /// 当前选中寄存器变量
        /// </summary>
        [AutoViewProperty("变量名", OptionItemsSource = nameof(RegSource), DisplayMemberPath = nameof(RegAnnotation.Variable), SelectedValuePath = nameof(RegAnnotation.Variable), StringType = StringType.IsLimited, Icon = "RegisteredTrademark", DisplayIndex = -4)]
        public string Variable 
        {
            get
            {
                return _Variable;
            }
            set
            {
                if (value != _Variable)
                {
                    _Variable = value;
                    OnPropertyChanged(nameof(Variable));
                    // Display fields are recomputed before their notifications, so bindings read
                    // the new values.
                    UpdateRegInfo();
                    OnPropertyChanged(nameof(RegName));
                    OnPropertyChanged(nameof(Desc));
                    OnPropertyChanged(nameof(DataType));
                    OnPropertyChanged(nameof(Unit));
                    OnPropertyChanged(nameof(Scale));
                    OnPropertyChanged(nameof(Offset));
                }
            }
        }

        private LinkProperty _LinkProperty;
        /// <summary>
        /// 关联属性
        /// </summary>
        [AutoViewProperty("链接属性", Icon = "FormatListBulleted", DisplayIndex = -3)]
        public LinkProperty LinkProperty
        {
            get
            {
                return _LinkProperty;
            }
            set
            {
                if (value != _LinkProperty)
                {
                    _LinkProperty = value;
                    OnPropertyChanged(nameof(LinkProperty));
                }
            }
        }
        /// <summary>
        /// 当前选中变量的协议寄存器地址
        /// </summary>
        [AutoViewProperty("寄存器", IsReadOnly = true, Icon = "TableSplitCell")]
        public string RegName { get; private set; }
        /// <summary>
        /// 当前选中寄存器变量的注释
        /// </summary>
        [AutoViewProperty("描述", IsReadOnly = true, Icon = "CardTextOutline")]
        public string Desc { get; private set; }
        /// <summary>
        /// 数据类型
        /// </summary>
        [AutoViewProperty("数据类型", IsReadOnly = true, Icon = "CodeJson")]
        public string DataType { get; private set; }
        /// <summary>
        /// 缩放倍率
        /// </summary>
        [AutoViewProperty("缩放", IsReadOnly = true, Icon = "MagnifyScan")]
        public string Scale { get; private set; }
        /// <summary>
        /// 偏移量
        /// </summary>
        [AutoViewProperty("偏移", IsReadOnly = true, Icon = "WavesArrowUp")]
        public string Offset { get; private set; }
        /// <summary>
        /// 单位
        /// </summary>
        [AutoViewProperty("单位", IsReadOnly = true, Icon = "PotOutline")]
        public string Unit { get; private set; }
       
        /// <summary>
        /// 克隆一个副本
        /// </summary>
        /// <returns></returns>
        public virtual LinkRegViewModel Clone()
        {
            // Only the link itself is copied; the device lists, AnnotationSource, ParentMachineId
            // and CanSelectMachine are not, so in the copy UpdateRegSource returns at once and the
            // display fields stay empty.
            LinkRegViewModel newObj = new LinkRegViewModel();
            newObj.MachineId = _MachineId;
            newObj.Variable = _Variable;
            newObj.LinkProperty = _LinkProperty;
            return newObj;
        }

        /// <summary>
        /// 将字符串的值更新到视图上
        /// </summary>
        /// <param name="str"></param>
        public virtual void UpdatePropertyByStr(string str)
        {
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }
                // Commas count as dots, so "M1,Temp" and "M1.Temp" split alike; a variable name
                // containing either character splits into extra parts.
                var values = str.Replace(',', '.').Split('.');
                // MachineId is assigned first so that device's register dictionary is in place
                // when the variable is looked up.
                MachineId = values[0];
                Variable = values[1];
                // Text with fewer than three parts throws at values[2] and lands in the catch,
                // leaving MachineId and Variable already assigned; e.g. "M1.Temp" sets both and
                // keeps the old LinkProperty. An unknown enum name also throws here.
                LinkProperty = (LinkProperty)Enum.Parse(typeof(LinkProperty), values[2]);
            }
            catch (Exception ex)
            {

            }
        }
        public override string ToString()
        {
            // An incomplete link has no text form and yields null rather than a partial string.
            if (string.IsNullOrEmpty(MachineId)||string.IsNullOrEmpty(Variable))
            {
                return null;
            }
            return $"{MachineId}.{Variable}.{LinkProperty}";
        }
    }
}
