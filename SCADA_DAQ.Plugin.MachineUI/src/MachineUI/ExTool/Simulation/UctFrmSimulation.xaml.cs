/*
 * Editor page for simulation solutions stored in a LiteDB file. Query loads every SimulationSln,
 * wires it to the shared device configuration and to change handlers, and binds the list to the
 * solution grid; the step grid edits the steps of the current solution. A tracked property edit,
 * an added step or a change to either collection sets IsValueChanged. Deleting a saved row only
 * flags it, so nothing leaves the database until Save removes flagged rows, clears the new and
 * modified flags and upserts the rest. The device configuration is read once in the constructor
 * from the file named in the application's system config.
 */
using LiteDB;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Simulation
{
    [UctMenu("设备仿真", Icon = "Material.GateNot")]
    public partial class UctFrmSimulation : BaseUctFrm
    {
        public static readonly ICommand SaveCommand = ApplicationCommands.Save;
        private bool isFirstLoad = true;
        /// <summary>
        /// Shared by every solution on the page: each one gets this instance as DeviceCfg, and new
        /// ones also get its Devices list as their target source.
        /// </summary>
        private DeviceCfg dcfg = new DeviceCfg();
        /// <summary>
        /// Null until Query runs; OnAdd and Save both rely on it having been assigned.
        /// </summary>
        private ObservableCollection<SimulationSln> simulations { get; set; }
        public UctFrmSimulation()
        {
            this.InitializeComponent();

            var toolBarButton = new ToolBarButton() { ButtonKind = ButtonKind.Save, Command = ApplicationCommands.Save };
            // The save button takes its enabled state from the toolbar's second item.
            toolBarButton.SetBinding(UIElement.IsEnabledProperty, new Binding("IsEnabled") { Source = ToolBar.Items[1] });
            var app = Application.Current as IApp;
            dcfg.Load(app.SystemConfig.DeviceCfgFile);

            Col_DeviceID.ItemsSource = dcfg.Devices;
            // A new solution gets the shared device list, the config and this page as dispatcher,
            // and is listened to for edits. Adding it to simulations also sets IsValueChanged
            // through Simulations_CollectionChanged.
            OnAdd = obj =>
            {
                var sln = new SimulationSln();
                sln.TargetDeviceSrc = dcfg.Devices;
                sln.DeviceCfg = dcfg;
                sln.Dispatcher = this;
                simulations.Add(sln);
                sln.PropertyChanged += Sln_PropertyChanged;
            };
            ToolBar.Items.Add(toolBarButton);
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save,
               (s, e) =>
               {
                   Save();
               },
               (s, e) =>
               {
                   // Saving is allowed only at ReadWrite access or higher.
                   e.CanExecute = this.AccessType >= AccessTypes.ReadWrite;
               })
               );
            DG_Sln.BeginRowDelete += DG_Sln_RowDeleted;
        }

        private void Sln_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only AdvPropertyChangedEventArgs count as edits, and only when IsModifyIgnore is
            // false; plain PropertyChangedEventArgs are ignored.
            if (e is AdvPropertyChangedEventArgs e1 && !e1.IsModifyIgnore)
                IsValueChanged = true;
        }

        private void DG_Sln_RowDeleted(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // The grid never removes rows itself; this handler decides what happens to each
            // deleted item.
            e.Cancel = true;
            if (e.DeletedItems != null)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    var di = e.DeletedItems[i] as SimulationSln;
                    // Items that are not SimulationSln are skipped. Saved rows stay visible,
                    // flagged IsDeleted, until Save removes them from the database and then from
                    // the list.
                    if (di != null)
                    {
                        if (di.IsNewItem)//新建未保存,删除本地数据
                        {
                            simulations.Remove(di);
                            di.PropertyChanged -= Sln_PropertyChanged;
                        }
                        else
                            di.IsDeleted = true;
                    }
                }
            }
        }
        #region 加载数据
        /// <summary>
        /// 保存
        /// </summary>
        private void Save()
        {
            // The path is relative to the working directory; Save and Query each open and dispose
            // their own connection.
            using (var db = new LiteDatabase($"Filename=Data\\Simulation.db"))
            {
                var col = db.GetCollection<SimulationSln>();
                var olddata = col.Query().ToList();
                // ToList takes a snapshot, so simulations can be modified inside the loop.
                var deln = simulations.Where(t => t.IsDeleted).ToList();
                foreach (var sln in deln)
                {
                    // Removed by _id. On this page only saved rows get IsDeleted, because unsaved
                    // ones are dropped when they are deleted.
                    col.Delete(sln._id);
                    sln.IsNewItem = false;
                    sln.IsModified = false;
                    sln.IsDeleted = false;
                    // Unsubscribed before removal so the dropped object no longer reaches this
                    // page.
                    sln.PropertyChanged -= Sln_PropertyChanged;
                    simulations.Remove(sln);
                }
                foreach (var item in simulations)
                {
                    foreach (var step in item.SimulationSteps)
                    {
                        step.IsNewItem = false;
                        step.IsModified = false;
                    }
                    item.IsNewItem = false;
                    item.IsModified = false;
                }
                // Cleared after the removals above, which themselves set IsValueChanged through
                // Simulations_CollectionChanged; clearing earlier would leave the page marked as
                // changed.
                IsValueChanged = false;
                // Upsert inserts solutions not yet stored and replaces those with a matching _id,
                // so every remaining row is written on each save.
                col.Upsert(simulations);
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        protected override Task Query()
        {
            using (var db = new LiteDatabase($"Filename=Data\\Simulation.db"))
            {
                var collection = db.GetCollection<SimulationSln>();
                var result = collection.Query().ToList();
                foreach (var sln in result)
                {
                    //设备源和设备地址绑定，便于选择
                    var srcDevice = dcfg.Devices.FirstOrDefault(t => t.DeviceID == sln.TargetDevice);
                    // Flags are reset before any handler is attached, so loading marks nothing as
                    // changed.
                    sln.IsNewItem = false;
                    sln.IsModified = false;
                    sln.DeviceCfg = dcfg;
                    if (srcDevice != null)
                    {
                        // If no group matches the device's AnnotationGroup, VariableSrc becomes
                        // null. If no device matches TargetDevice, VariableSrc is not assigned
                        // here.
                        sln.VariableSrc = dcfg.AnnotationGroups.FirstOrDefault(t => t.ID == srcDevice.AnnotationGroup)?.RegAnnotations.ToList();
                    }
                    foreach (var step in sln.SimulationSteps)
                    {
                        // Each step gets its own copy of the list, so changes to one step's list
                        // do not touch the others. A null VariableSrc leaves the step's list
                        // null.
                        step.VariableSrc = sln.VariableSrc?.ToList();
                        step.IsNewItem = false;
                        step.IsModified = false;
                        step.PropertyChanged += Sln_PropertyChanged;
                    }
                    sln.Dispatcher = this;
                    // Adding, removing or replacing steps of a loaded solution sets
                    // IsValueChanged.
                    sln.SimulationSteps.CollectionChanged += SimulationSteps_CollectionChanged;
                    sln.PropertyChanged += Sln_PropertyChanged;
                }
                // The collection is built and its handler attached only after every item is
                // prepared, so filling it does not set IsValueChanged.
                simulations = new ObservableCollection<SimulationSln>(result);
                simulations.CollectionChanged += Simulations_CollectionChanged;
            }
            DG_Sln.ItemsSource = simulations;
            // All of the work above is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        private void SimulationSteps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IsValueChanged = true;
        }

        private void Simulations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IsValueChanged = true;
        }


        #endregion

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no solution is current.
            if (DG_Sln.CurrentItem is SimulationSln sln)
                sln.SimulationSteps.Add(new SimulationStep());
        }
        void CopySteps()
        {
            if (DG_Sln.CurrentItem is SimulationSln sln)
            {
                if (DG_Steps.SelectedItems.Count > 0)
                {
                    var res = new List<SimulationStep>();
                    foreach (SimulationStep t in DG_Steps.SelectedItems)
                    {
                        // Each selected step is cloned through ReflectionHelper, and its Remark
                        // and LogMessage are passed through the Increase extension.
                        var clone = ReflectionHelper.Clone(t);
                        clone.Remark = t.Remark.Increase();
                        clone.LogMessage = t.LogMessage.Increase();
                        res.Add(clone);
                    }
                    // Copies are inserted in SelectedItems order, right after the step that comes
                    // last in SelectedItems. For example, if SelectedItems holds the steps at
                    // indexes 5 and 2, lastIndex is 2 and the clones land at 3 and 4.
                    var lastIndex = sln.SimulationSteps.IndexOf(DG_Steps.SelectedItems[res.Count - 1] as SimulationStep);
                    for (int i = 0; i < res.Count; i++)
                    {
                        sln.SimulationSteps.Insert(lastIndex + 1 + i, res[i]);
                    }
                }
            }
        }

        private void DG_Sln_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DG_Sln.CurrentItem is SimulationSln sln)
            {
                //绑定目标对象寄存器反选
                var column = DG_Steps.Columns.OfType<DataGridMultiLineTextBox>().FirstOrDefault(t => t.Header?.ToString() == "目标对象");
                if (column != null)
                {
                    // The target options are the IDs of enabled devices with "this" put first:
                    // devices A (enabled) and B (disabled) give ["this", "A"].
                    var res = sln.DeviceCfg.Devices.Where(t => t.IsEnable).Select(t => t.DeviceID).ToList();
                    res.Insert(0, "this");
                    column.ItemsSource = res;
                }
                //绑定变量名称,如果是动态则已为每个仿真步骤绑定
                var columnVarName = DG_Steps.Columns.OfType<DataGridMultiLineTextBox>().FirstOrDefault(t => t.Header?.ToString() == "变量名称");
                if (columnVarName != null)
                {
                    // Both paths use Variable, so the value a step stores is the variable name
                    // itself; a null VariableSrc leaves the column without options.
                    columnVarName.ItemsSource = sln.VariableSrc;
                    columnVarName.SelectedValuePath = "Variable";
                    columnVarName.DisplayMemberPath = "Variable";
                }
            }
        }

        private void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            if (DG_Sln.CurrentItem is SimulationSln sln)
            {
                // Reads SimulationStep rows from the chosen file, passing "执行步骤" as the second
                // argument. The current steps are then replaced wholesale rather than merged.
                var simulationSteps = ExcelHelper.GetImportData<SimulationStep>(e.OpenFileName, "执行步骤");
                // Clear and each Add raise CollectionChanged, which marks the page as changed for
                // solutions loaded through Query.
                sln.SimulationSteps.Clear();
                foreach (var item in simulationSteps)
                    sln.SimulationSteps.Add(item);
            }
        }

        private void Btn_Copy_Click(object sender, RoutedEventArgs e)
        {
            CopySteps();
        }
    }
}
