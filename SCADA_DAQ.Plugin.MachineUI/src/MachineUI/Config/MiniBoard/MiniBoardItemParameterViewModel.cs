/*
 * Edits one named parameter of a mini board item: a display name, the machine it reads from, and
 * the variable on that machine. Assigning MachineId calls UpdateSource. When DeviceCfgRoot is set,
 * UpdateSource rebuilds the selectable machine IDs and loads the variable dictionary of the
 * resolved device. GetRealMachineId maps an empty ID or "this" to ParentMachineId, which the
 * owning board supplies. Create, Restore and the explicit cast move only the name, machine and
 * variable between this class and MiniBoardItemParameter. CreateBoardItemParameters supplies the
 * default parameter set for each item type.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using System.Collections.Generic;
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA.Drive;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard
{
    public class MiniBoardItemParameterViewModel : ObservableObject
    {
        [JsonIgnore]
        public Config.DeviceCfgViewModel DeviceCfgRoot { get; set; }

        /// <summary>
        /// Set from outside, for example by the board's MachineId setter. It is the fallback
        /// whenever MachineId is empty or "this".
        /// </summary>
        [JsonIgnore]
        public string ParentMachineId { get; set; }

        private string _ParaName;

        [AutoViewProperty("参数名称")]
        public string ParaName
        {
            get { return _ParaName; }
            set
            {
                if (value != _ParaName)
                {
                    _ParaName = value;
                    OnPropertyChanged(nameof(ParaName));
                }
            }
        }
        private string _MachineId;

        [AutoViewProperty("设备ID")]
        public string MachineId
        {
            get { return _MachineId; }
            // UpdateSource runs on every change, so DeviceCfgRoot must already be set for the
            // lists to fill. Create and Clone both assign DeviceCfgRoot first.
            set
            {
                if (value != _MachineId)
                {
                    _MachineId = value;
                    UpdateSource();
                    OnPropertyChanged(nameof(MachineId));
                }
            }
        }
        private string _Variable;

        [AutoViewProperty("变量名称")]
        public string Variable
        {
            get { return _Variable; }
            set
            {
                if (value != _Variable)
                {
                    _Variable = value;
                    OnPropertyChanged(nameof(Variable));
                }
            }
        }
        private List<string> _MachineIdSource;
        [JsonIgnore]
        public List<string> MachineIdSource
        {
            get { return _MachineIdSource; }
            set
            {
                if (value != _MachineIdSource)
                {
                    _MachineIdSource = value;
                    OnPropertyChanged(nameof(MachineIdSource));
                }
            }
        }
        /// <summary>
        /// The initializer order matters. DeviceCfgRoot and ParentMachineId come before MachineId,
        /// so the MachineId setter resolves against them. The source list and dictionary start out
        /// shared by reference with the original. UpdateSource then replaces MachineIdSource when
        /// DeviceCfgRoot is set and MachineId is non-null. It also replaces VariableSource if that
        /// ID resolves to an enabled device. IsNewItem and IsModified are copied last.
        /// </summary>
        public MiniBoardItemParameterViewModel Clone()
        {
            return new MiniBoardItemParameterViewModel
            {
                DeviceCfgRoot = this.DeviceCfgRoot,
                ParentMachineId = ParentMachineId,
                VariableSource = this.VariableSource,
                MachineIdSource = this.MachineIdSource,
                ParaName = this.ParaName,
                Variable = this.Variable,
                MachineId = this.MachineId,
                IsNewItem = this.IsNewItem,
                IsModified = this.IsModified,
            };
        }

        /// <summary>
        /// Example: MachineId "M2" returns "M2". MachineId null, "" or "this" returns
        /// ParentMachineId, which may itself be null.
        /// </summary>
        public string GetRealMachineId()
        {
            if (string.IsNullOrEmpty(MachineId) == false && MachineId != "this")
            {
                return MachineId;
            }
            else
            {
                return ParentMachineId;
            }
        }
        private Dictionary<string, RegInfo> _VariableSource;
        [JsonIgnore]
        public Dictionary<string, RegInfo> VariableSource
        {
            get { return _VariableSource; }
            set
            {
                if (value != _VariableSource)
                {
                    _VariableSource = value;
                    OnPropertyChanged(nameof(VariableSource));
                }
            }
        }
        public void UpdateSource()
        {
            if (DeviceCfgRoot != null)
            {
                // Lists enabled devices first, then enabled barcode readers. Example: device A
                // enabled, device B disabled and reader R enabled give ["A","R"], which becomes
                // ["this","A","R"] after the insert below.
                MachineIdSource = DeviceCfgRoot.Devices.Where(t => t.IsEnable == true).Select(t => t.DeviceID)
                    .Concat(DeviceCfgRoot.BarcodeReaders.Where(t => t.IsEnable == true).Select(t => t.DeviceID)).ToList();
                MachineIdSource.Insert(0, "this");
                // Variables are looked up only among enabled Devices, not barcode readers. If
                // nothing matches, VariableSource keeps its previous value.
                var ndev = DeviceCfgRoot.Devices.FirstOrDefault(t => t.DeviceID == GetRealMachineId() && t.IsEnable == true);
                if (ndev != null)
                {
                    // Annotation groups are keyed by ID here, so two groups with the same ID make
                    // ToDictionary throw.
                    VariableSource = LinkRegViewModel.GetDeviceRegs(DeviceCfgRoot.AnnotationGroups.ToDictionary(t => t.ID, t => t), ndev, out _);
                }
                // The MachineIdSource setter already notified before Insert mutated the list in
                // place. Notifying again lets bound views see the leading "this".
                OnPropertyChanged(nameof(MachineIdSource));
                OnPropertyChanged(nameof(VariableSource));
            }
        }
        /// <summary>
        /// Assigning MachineId runs UpdateSource, so the sources are loaded only if DeviceCfgRoot
        /// was set beforehand. The cleared state flags are not touched here.
        /// </summary>
        public void Restore(MiniBoardItemParameter boardItemParameter)
        {
            ParaName = boardItemParameter.ParaName;
            MachineId = boardItemParameter.MachineId;
            Variable = boardItemParameter.Variable;
        }
        /// <summary>
        /// Only the name, machine ID and variable are carried over. DeviceCfgRoot, ParentMachineId,
        /// the sources and the state flags are dropped.
        /// </summary>
        public static explicit operator MiniBoardItemParameter(MiniBoardItemParameterViewModel model)
        {
            return new MiniBoardItemParameter
            {
                ParaName = model.ParaName,
                MachineId = model.MachineId,
                Variable = model.Variable,
            };
        }
        public static MiniBoardItemParameterViewModel Create(Config.DeviceCfgViewModel deviceCfg, MiniBoardItemParameter boardItemParameter)
        {
            MiniBoardItemParameterViewModel miniBoardItemParameterViewModel = new MiniBoardItemParameterViewModel { DeviceCfgRoot = deviceCfg };
            miniBoardItemParameterViewModel.Restore(boardItemParameter);
            return miniBoardItemParameterViewModel;
        }
        /// <summary>
        /// Returns new parameters with no DeviceCfgRoot, MachineId or sources, holding only preset
        /// names and variable keys. Device yields an empty list, and ThreePhaseElectricityMeter
        /// yields 12 entries. Any type without its own case gets three generically named parameters
        /// with a null Variable. Every call builds fresh objects, so callers can modify them
        /// independently.
        /// </summary>
        public static List<MiniBoardItemParameterViewModel> CreateBoardItemParameters(MiniBoardItemType boardItemType)
        {
            List<MiniBoardItemParameterViewModel> miniBoardItemParameters = new List<MiniBoardItemParameterViewModel>();
            switch (boardItemType)
            {
                case MiniBoardItemType.Device:
                    break;
                case MiniBoardItemType.BarcodeReader:
                    {
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "成功次数", Variable = "Max" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "失败次数", Variable = "Min" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "成功率", Variable = "Min" });
                    }
                    break;
                case MiniBoardItemType.PorgressBar:
                    {
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "最大值", Variable = "Max" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "最小值", Variable = "Min" });
                    }
                    break;
                case MiniBoardItemType.ElectricityMeter:
                    {
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "电压", Variable = "Voltage" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "电流", Variable = "Amps" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "功率", Variable = "Power" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "变比", Variable = "CT" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "功率因素", Variable = "Factor" });
                    }
                    break;
                case MiniBoardItemType.ThreePhaseElectricityMeter:
                    {
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "A相电压", Variable = "Va" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "B相电压", Variable = "Vb" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "C相电压", Variable = "Vc" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "A相电流", Variable = "Ia" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "B相电流", Variable = "Ib" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "C相电流", Variable = "Ic" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "A相功率", Variable = "Pa" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "B相功率", Variable = "Pb" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "C相功率", Variable = "Pc" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "总功率", Variable = "Power" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "变比", Variable = "CT" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "功率因素", Variable = "Factor" });
                    }
                    break;
                case MiniBoardItemType.GasMeter:
                    {
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "气体流量", Variable = "Flow" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "气体总量", Variable = "Total" });
                    }
                    break;
                case MiniBoardItemType.WeighterWithSate:
                    {
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "稳态", Variable = "State" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "模式", Variable = "Model" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "单位", Variable = "Unit" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "时间", Variable = "Unit" });
                    }
                    break;
                default:
                    {
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "参数1" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "参数2" });
                        miniBoardItemParameters.Add(new MiniBoardItemParameterViewModel { ParaName = "参数3" });
                    }
                    break;
            }
            return miniBoardItemParameters;
        }
    }
}
