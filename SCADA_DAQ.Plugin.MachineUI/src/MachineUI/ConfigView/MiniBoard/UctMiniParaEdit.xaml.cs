/*
 * Backs a grid for editing the parameters of a mini board, along with a row model for board items
 * read from an import file. The grid edits the caller's parameter collection directly, so rows
 * added by the Add button or by importing a spreadsheet land in that same collection. Each new
 * parameter is tied to the parent machine and the device configuration before UpdateSource is
 * called on it and it is added.
 */
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView.MiniBoard
{
    internal class MiniBoardImportModel
    {
        [AutoViewProperty("Key")]
        public string Key { get; set; }
        [AutoViewProperty("描述")]
        public string Desc { get; set; }
        [AutoViewProperty("标题")]
        public string Title { get; set; }
        [AutoViewProperty("样式")]
        public CardStyle BoardStyle { get; set; }
        [AutoViewProperty("关联寄存器")]
        public string LinkReg { get; set; }
        [AutoViewProperty("设备")]
        public string MachineId { get; set; }
        [AutoViewProperty("启用")]
        public bool IsEnable { get; set; } = true;

        /// <summary>
        /// Copies the plain fields onto a new board item, then fills its linked register from the
        /// LinkReg text.
        /// </summary>
        public MiniBoardItemViewModel ToMiniBoardItem()
        {
            MiniBoardItemViewModel config = new MiniBoardItemViewModel
            {
                IsEnable = IsEnable,
                BoardStyle = BoardStyle,
                Desc = Desc,
                Key = Key,
                Title = Title,
                MachineId = MachineId
            };
            config.LinkReg.UpdatePropertyByStr(LinkReg);
            // This is set after the text is applied, so the row's machine ID takes precedence over
            // any machine ID the text sets.
            config.LinkReg.MachineId = MachineId;
            return config;
        }
    }


    /// <summary>
    /// UctMiniParaEdit.xaml 的交互逻辑
    /// </summary>
    public partial class UctMiniParaEdit : SmartGrid
    {
        DeviceCfgViewModel DeviceCfgViewModel { get; set; }
        string ParentMachine { get; set; }
        ObservableCollection<MiniBoardItemParameterViewModel> Paras { get; set; }
        public UctMiniParaEdit()
        {
            InitializeComponent();
        }
        public UctMiniParaEdit(DeviceCfgViewModel deviceCfgViewModel, string parentMachine, ObservableCollection<MiniBoardItemParameterViewModel> paras) : this()
        {
            DeviceCfgViewModel = deviceCfgViewModel;
            ParentMachine = parentMachine;
            Paras = paras;
            // Binds the grid to the same collection object the caller passed, not a copy.
            this.ItemsSource = Paras;
        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // ParaName is produced by StringHelper.Increase from the base name and the names
            // already in the list.
            MiniBoardItemParameterViewModel item = new MiniBoardItemParameterViewModel()
            {
                ParentMachineId = ParentMachine,
                DeviceCfgRoot = DeviceCfgViewModel,
                ParaName = StringHelper.Increase("参数", Paras.Select(t => t.ParaName))
            };
            // UpdateSource runs only after the parent machine and device configuration are set,
            // the same order the import handler uses.
            item.UpdateSource();
            Paras.Add(item);
        }

        /// <summary>
        /// Rows are added one at a time as they are enumerated, so a failure partway through leaves
        /// the earlier rows in the list.
        /// </summary>
        private void Btn_MappingImport_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            // Each row of the chosen file becomes a parameter, joined to the board as Add does.
            foreach (var item in ExcelHelper.GetImportData<MiniBoardItemParameterViewModel>(e.OpenFileName, ExportSheetName, 1, 1))
            {
                item.ParentMachineId = ParentMachine;
                item.DeviceCfgRoot = DeviceCfgViewModel;
                item.UpdateSource();
                Paras.Add(item);
            }
        }
    }
}
