/*
 * Edits a grid of annotation groups, each holding register annotations and tied to one target
 * device, on top of the shared edit-grid base. The constructor receives the device list and the
 * group collection from its caller, counts each group's references, and binds the grid to that
 * same collection, so adds and removals show up directly. Creating or copying a group opens a
 * child form, and its confirm callback checks the name, finds the device, fills registers from a
 * driver instance when not copying, then links the device and adds the group on the UI thread.
 * Deleting rows removes unsaved groups and only flags saved ones.
 */
using MahApps.Metro.IconPacks;
using NPOI.HSSF.Record.Chart;
using SCADA_DAQ.Plugin.Machine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static SCADA_DAQ.Plugin.MachineUI.ConfigView.UctAnnotationGroupDataGrid;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.MachineUI.Config;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// UctAnnotationGroupDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctAnnotationGroupDataGrid : BaseEditGrid
    {

        /// <summary>
        /// Device list owned by the caller; groups are linked to devices through each device's
        /// AnnotationGroup, which holds a group ID.
        /// </summary>
        ObservableCollection<DeviceConfigViewModel> DeviceItems { get; set; }

        /// <summary>
        /// The same instance as ItemsSource, so Add and Remove here change the visible rows and the
        /// caller's collection.
        /// </summary>
        ObservableCollection<AnnotationGroupViewModel> AnnotationGroups { get; set; }


        public UctAnnotationGroupDataGrid()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Sets up a grid bound to the caller's collections; any exception during setup is only
        /// traced, which can leave the grid partly wired.
        /// </summary>
        public UctAnnotationGroupDataGrid(ObservableCollection<DeviceConfigViewModel> deviceItems, ObservableCollection<AnnotationGroupViewModel> annotationGroups, bool isReadOnly) : this()
        {
            try
            {
                DeviceItems = deviceItems;
                foreach (var item in annotationGroups)
                {
                    // RefCount is the number of devices pointing at this group's ID, for example 3
                    // when three devices have AnnotationGroup equal to 2; it is computed only
                    // here.
                    item.RefCount = DeviceItems.Count(t => t.AnnotationGroup == item.ID);
                }
                this.AnnotationGroups = annotationGroups;
                this.ItemsSource = annotationGroups;

                InitGroupFilter(null);
                this.BeginRowDelete += UctAnnotationGroupDataGrid_BeginRowDelete;
                this.IsReadOnly = isReadOnly;
                this.Loaded += UctAnnotationGroupDataGrid_Loaded;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        private void UctAnnotationGroupDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds device choices for the target column: DeviceID "PLC1" with Desc "Line A"
            // shows "PLC1(Line A)", an empty Desc shows just "PLC1", and a null DeviceID with
            // empty Desc shows "".
            this.Col_TargetDevice.ItemsSource = this.DeviceItems.Select(t => { return new { DeviceID = string.IsNullOrEmpty(t.Desc) ? (t.DeviceID ?? "") : t.DeviceID + "(" + t.Desc + ")", t.UID }; });
        }

        private void UctAnnotationGroupDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // Always cancels the grid's own delete and handles each row below instead.
            e.Cancel = true;
            if (e.DeletedItems != null)
            {
                for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    if (e.DeletedItems[i] is AnnotationGroupViewModel t)
                    {
                        // Unsaved groups are dropped from the collection outright; saved ones stay
                        // in the list and are only marked IsDeleted.
                        if (t.IsNewItem)
                        {
                            this.AnnotationGroups.Remove(t);
                        }
                        else
                        {
                            t.IsDeleted = true;
                        }
                    }
                }
            }
        }

        public override void CreateNew()
        {
            CreateAnnotationGroup();
        }

        public override void Copy()
        {
            // Copy does nothing unless the current row is an annotation group.
            if (GetCurrentItem() is AnnotationGroupViewModel copysource)
            {
                CreateAnnotationGroup(copysource);
            }
        }

        public override Task<bool> ImportData(string fileName)
        {
            // Runs on a thread-pool thread and yields true without reading fileName.
            return Task.Run(() =>
            {
                return true;
            });
        }

        void CreateAnnotationGroup(AnnotationGroupViewModel copysource = null)
        {
            var newGroup = new AnnotationGroupViewModel();
            if (copysource != null)
            {
                // A copy starts as a JSON clone, so it carries the source's register annotations;
                // its name is passed through Increase along with every existing group name.
                newGroup = copysource.JsonClone();
                newGroup.GroupName = copysource.GroupName.Increase((from t in AnnotationGroups select t.GroupName).ToList(), 1);
            }
            var newItemFrm = new SCADA.CommonCtrl.WpfControl.AutoView(newGroup, new string[] { "ID", "GroupName", "TargetDeviceID", "Desc" }) { Title = "添加注释组" };
            newItemFrm.SetDataContext("TargetDeviceID", this.DeviceItems.Select(t => { return new { DeviceID = string.IsNullOrEmpty(t.Desc) ? (t.DeviceID ?? "") : t.DeviceID + "(" + t.Desc + ")", t.UID }; }), "DeviceID", "UID");
            // ID is one above the highest existing ID, for example IDs 1 and 4 give 5, or 1 when
            // the list is empty; it is fixed once, before the form opens.
            newGroup.ID = this.AnnotationGroups?.Count > 0 ? this.AnnotationGroups.Max(t => t.ID) + 1 : 1;
            // The callback's return value decides the child window's outcome; false when the name
            // already exists, no device matches or registers cannot be read, and in those cases
            // nothing is added and no device is reassigned.
            this.GetParentObject<BaseUctFrm>().ShowChildWindow(newItemFrm, "添加注释组", () =>
            {
                var isGroupExists = false;
                //保证线程安全，dispatcher跟this关联的
                this.Dispatcher.Invoke(() =>
                {
                    // The duplicate check runs on the UI thread, where the bound collection lives,
                    // and compares names exactly.
                    isGroupExists = this.AnnotationGroups.Any(t => t.GroupName == newGroup.GroupName);
                });
                if (isGroupExists)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(Application.Current?.MainWindow, "注释组 " + newGroup.GroupName + " 已经存在了", "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    });
                    return false;
                }
                // The device is looked up by UID from the chosen TargetDeviceID; if nothing
                // matches, nothing is added.
                var device = DeviceItems.Where(t => t.UID == newGroup.TargetDeviceID).FirstOrDefault();
                if (device == null)
                {
                    return false;
                }

                // A driver instance is created from the type registered for the device's protocol;
                // it is used only to read that protocol's register definitions.
                var obj = (SCADA.BaseDevice)Activator.CreateInstance(DeviceHelper.GetInstance().PlcDrives[device.Protocol], new object[] { null, "0" });

                // Only a fresh group loads registers from the driver; a copy keeps the annotations
                // it cloned.
                if (copysource == null)
                {
                    Dictionary<string, SCADA.Drive.RegInfo> annotations = null;
                    string errMsg = "";
                    // With no ListenReg, GetRegisters("") gives the driver's own register table
                    // (DL/T645 and IEC 102 list every function code; range drivers give none).
                    if (string.IsNullOrEmpty(device.ListenReg))
                    {
                        annotations = obj.ListenReg;                           
                        annotations = obj.GetRegisters(device.ListenReg);
                    }
                    else
                    {
                        try
                        {
                            annotations = obj.GetRegisters(device.ListenReg);
                        }
                        catch (Exception ex)
                        {
                            // The exception text is kept for the warning below, and annotations
                            // stays null.
                            errMsg = ex.ToString();
                        }
                    }
                    if (annotations != null)
                    {
                        // Each register becomes one annotation row, copying its comment fields and
                        // pointing Parent back to the new group.
                        newGroup.RegAnnotations = new ObservableCollection<RegAnnotationExViewModel>(annotations.Values.Select(t =>
                        {
                            return new RegAnnotationExViewModel()
                            {
                                GroupName = t.Comment.GroupName,
                                Offset = t.Comment.Offset,
                                RegName = t.RegName,
                                ViewType = t.Comment.ViewType,
                                Annotation = t.Comment.Annotation,
                                Scale = t.Comment.Scale,
                                StringLength = t.Comment.StringLength,
                                Unit = t.Comment.Unit,
                                Variable = t.Comment.Variable,
                                ByteSequence = t.Comment.ByteSequence,
                                Parent = newGroup,
                            };
                        }));
                        // Linking the device and adding the group run together on the UI thread,
                        // and only after the registers were read.
                        this.Dispatcher.Invoke(() =>
                        {
                            device.AnnotationGroup = newGroup.ID;
                            AnnotationGroups.Add(newGroup);
                        });
                        return true;
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // Reached when the register lookup threw or returned null; the error
                            // text is empty in the latter case.
                            MessageBox.Show(Application.Current.MainWindow, "寄存器获取失败,详情如下\r\n" + errMsg, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                        });
                    }
                    return false;
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // A copy is also linked to the chosen device, which moves that device off
                        // its previous group.
                        device.AnnotationGroup = newGroup.ID;
                        this.AnnotationGroups.Add(newGroup);
                    });
                }
                return true;
            });
        }

        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            // The handler is async void, so any exception from the import is raised on the UI
            // thread rather than returned.
            await ImportData(e.OpenFileName);
        }

        public override void Dispose()
        {
            // Clears the collection passed in by the caller, so the caller's list of groups is
            // emptied too.
            this.AnnotationGroups.Clear();
        }
    }
}
