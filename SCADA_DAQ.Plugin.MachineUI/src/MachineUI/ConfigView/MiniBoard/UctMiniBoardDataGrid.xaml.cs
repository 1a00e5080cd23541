/*
 * Editor grid for the mini-board configurations held by a DeviceCfgViewModel, with a second grid
 * (DG_Mapping) showing the items of whichever board is current. The full list _miniBoards is the
 * view model's own MiniBoards collection. The main grid shows DisplayMiniBoards, a copy rebuilt by
 * OnGroupFilterChange after filter changes and imports, so adds and removals are applied to both
 * lists. Column commands open child windows on working copies and write results back only in the
 * window's callback. Excel imports read on a worker thread and apply every collection change on
 * the UI thread through the Dispatcher.
 */
using Newtonsoft.Json;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView.MiniBoard
{
    /// <summary>
    /// UctMiniBoardDataGrid.xaml 的交互逻辑
    /// </summary>
    public partial class UctMiniBoardDataGrid : TriggerTaskGrid
    {
        /// <summary>
        /// The view model's own MiniBoards collection, not a copy: additions, removals and the
        /// clearing in Dispose reach deviceCfgViewModel directly.
        /// </summary>
        ObservableCollection<MiniBoardConfigViewModel> _miniBoards;
        /// <summary>
        /// Filtered subset bound to the grid; a new instance is created on each filter change, so
        /// references to an earlier instance go stale.
        /// </summary>
        ObservableCollection<MiniBoardConfigViewModel> DisplayMiniBoards { get; set; }

        public UctMiniBoardDataGrid()
        {
            InitializeComponent();
        }


        /// <summary>
        /// isReadOnly is not read here; ReloadMappingItems takes the read-only state from the
        /// IsReadOnly property instead.
        /// </summary>
        public UctMiniBoardDataGrid(DeviceCfgViewModel deviceCfgViewModel, bool isReadOnly) : this()
        {
            try
            {
                this.DeviceCfgViewModel = deviceCfgViewModel;
                ExportSheetName = "简易看板";
                this.Annotations = deviceCfgViewModel.AnnotationGroups;
                this.DeviceItems = deviceCfgViewModel.Devices;
                _miniBoards = deviceCfgViewModel.MiniBoards;
                this.ItemsSource = DisplayMiniBoards;
                BeginRowDelete += UctWebHookTaskDataGrid_BeginRowDelete;

                // OnInitGroup builds the group filter, creates DisplayMiniBoards and reassigns
                // ItemsSource to it.
                OnInitGroup();
                Col_BoardStyle.ItemsSource = EnumHelper.GetDisplayDictionary(typeof(BoardStyle));
                Col_CardStyle.ItemsSource = EnumHelper.GetDisplayDictionary(typeof(BoardStyle));
                Col_BoardItemType.ItemsSource = EnumHelper.GetDisplayDictionary(typeof(MiniBoardItemType));
                Col_LinkReg.OperateCommand = new DelegateCommand(obj =>
                {
                    LinkRegEdit(obj);
                },
                task =>
                {
                    return true;
                });

                Col_LinkReg.CanExtendEdit = true;
                // Clearing blanks the machine and variable of the existing LinkReg object rather
                // than replacing it.
                Col_LinkReg.ClearCommand = new DelegateCommand(task =>
                {
                    var reg = (task as MiniBoardItemViewModel).LinkReg;
                    reg.MachineId = "";
                    reg.Variable = "";
                },
                task =>
                {
                    return true;
                });
                Col_Paras.OperateCommand = new DelegateCommand(obj =>
                {
                    var item = obj as MiniBoardItemViewModel;
                    // Parameters are cloned so edits made in the child window leave item.Paras
                    // untouched until the callback assigns the edited list back.
                    var paras = new ObservableCollection<MiniBoardItemParameterViewModel>(item.Paras.Select(t => t.Clone()));
                    foreach (var para in paras)
                    {
                        // Each clone is tied to the item's machine as resolved by GetRealMachineId
                        // before UpdateSource runs.
                        para.ParentMachineId = item.GetRealMachineId();
                        para.UpdateSource();
                    }
                    var paraEdit = new UctMiniParaEdit(DeviceCfgViewModel, item.GetRealMachineId(), paras);
                    // The null-conditional means no window opens when the grid has no BaseUctFrm
                    // ancestor.
                    this.GetParentObject<BaseUctFrm>()?.ShowChildWindow(paraEdit, $"编辑参数【{item.Key}】", () =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            item.Paras = paras.ToList();
                        });
                        return true;
                    });
                },
                task =>
                {
                    return true;
                });
                Col_BoardLayOut.OperateCommand = new DelegateCommand(task =>
                {
                    var regViewModel = (MiniBoardConfigViewModel)task;

                    // When deserializing BoardLayoutJson yields null, a fresh default layout is
                    // edited instead.
                    BoardLayoutConfigViewModel layout = JsonHelper.JsonDeserialize<BoardLayoutConfigViewModel>(regViewModel.BoardLayoutJson) ?? new BoardLayoutConfigViewModel();

                    var AutoView = new AutoView(layout);
                    this.GetParentObject<BaseUctFrm>().ShowChildWindow(AutoView, regViewModel.BoardName + "-布局", () =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // AutoView edits the layout object in place; the callback stores that
                            // object through BoardLaytout.
                            regViewModel.BoardLaytout = layout;
                        });
                        return true;
                    });
                },
                task =>
                {
                    return true;
                });
                Col_MainMachine.ItemsSource = DeviceItems;
            }
            catch (Exception ex)
            {
                // A failure during setup is only traced; construction still completes, possibly
                // with later columns left unconfigured.
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        public override void OnInitGroup()
        {
            // Group names come from all boards, not just displayed ones; ToLookup groups by name,
            // so each name appears once.
            var allGroups = _miniBoards.ToLookup(t => t.GroupName).Select(t => t.Key);
            InitGroupFilter(allGroups);
            OnGroupFilterChange(SelectedGroups);
        }

        private void UctWebHookTaskDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // The grid's own delete is cancelled: unsaved new boards are removed from both lists,
            // while existing boards are only flagged IsDeleted and stay in the lists.
            e.Cancel = true;
            if (e.DeletedItems != null)
            {
                for (var i = e.DeletedItems.Count - 1; i >= 0; i--)
                {
                    if (e.DeletedItems[i] is MiniBoardConfigViewModel task)
                    {
                        if (task.IsNewItem)
                        {
                            _miniBoards.Remove(task);
                            DisplayMiniBoards.Remove(task);
                        }
                        else
                        {
                            task.IsDeleted = true;
                        }
                    }
                }
            }
        }

        public override void OnGroupFilterChange(IEnumerable<string> selectedGroups)
        {
            base.OnGroupFilterChange(selectedGroups);
            // A null selection shows every board; an empty selection shows none, since Any over no
            // groups is false.
            if (selectedGroups == null)
            {
                DisplayMiniBoards = new ObservableCollection<MiniBoardConfigViewModel>(_miniBoards);
            }
            else
            {
                DisplayMiniBoards = new ObservableCollection<MiniBoardConfigViewModel>(_miniBoards.Where(t => selectedGroups.Any(p => p == t.GroupName)).ToList());
            }
            // Rebinding is required because DisplayMiniBoards now refers to a new collection
            // instance.
            this.ItemsSource = DisplayMiniBoards;
        }

        public override void CreateNew()
        {
            CreatMiniBoard();
        }
        public override void Copy()
        {
            // Copy does nothing when the current row is not a board.
            if (GetCurrentItem() is MiniBoardConfigViewModel item)
            {
                CreatMiniBoard(item);
            }
        }
        private void CreatMiniBoard(MiniBoardConfigViewModel miniBoardConfig = null)
        {
            if (miniBoardConfig != null)
            {
                // The clone is added directly without a dialog; only its BoardID changes, computed
                // by StringHelper.Increase from the source ID and the list of existing IDs.
                var copyMiniBoard = JsonHelper.JsonClone(miniBoardConfig);
                copyMiniBoard.BoardID = StringHelper.Increase(copyMiniBoard.BoardID, _miniBoards.Select(t => t.BoardID), 1);
                _miniBoards.Add(copyMiniBoard);
                DisplayMiniBoards.Add(copyMiniBoard);
            }
            else
            {
                var newTask = new MiniBoardConfigViewModel()
                {
                    BoardID = StringHelper.Increase("MiniBoard", _miniBoards.Select(t => t.BoardID), 1)
                };
                // A new board is edited in an AutoView dialog and is added only when the callback
                // runs.
                var autoView = new AutoView(newTask) { Title = "添加简易看板" };
                this.GetParentObject<BaseUctFrm>()?.ShowChildWindow(autoView, "添加简易看板", () =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // A JSON clone of the edited object is stored, so the added row is a
                        // separate instance from the one the dialog was bound to.
                        var team = JsonHelper.JsonClone(newTask);
                        _miniBoards.Add(team);
                        DisplayMiniBoards.Add(team);
                    });
                    return true;
                });
            }
        }
        /// <summary>
        /// async void wrapper for file drops; the bool result of ImportData is discarded.
        /// </summary>
        public async void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }


        public override async Task<bool> ImportData(string fileName)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Excel parsing runs on the thread-pool thread, reading the sheet named by
                    // ExportSheetName.
                    var dt = ExcelHelper.GetImportData<MiniBoardConfigViewModel>(fileName, ExportSheetName, 1, 1);
                    // Collection changes are marshalled to the UI thread because these collections
                    // feed bound grids.
                    this.Dispatcher.Invoke(() =>
                    {
                        // A null result leaves the existing boards untouched, yet the method still
                        // returns true.
                        if (dt != null)
                        {
                            // Emptying with RemoveAt keeps the same collection instance
                            // deviceCfgViewModel holds, so the import replaces its contents rather
                            // than a copy's.
                            while (_miniBoards.Count > 0)
                            {
                                _miniBoards.RemoveAt(0);
                            }
                            foreach (var config in dt)
                            {
                                _miniBoards.Add(config);
                            }
                            // Rebuilds DisplayMiniBoards, since imported boards are not added to
                            // it directly.
                            OnGroupFilterChange(SelectedGroups);
                        }
                    });
                    return true;
                }
                catch (Exception)
                {
                    // Any exception from reading or applying the data is swallowed and reported
                    // only as false.
                    return false;
                }
            });
        }

        private void ReloadMappingItems(MiniBoardConfigViewModel miniBoard)
        {
            // Records the board row whose items the mapping grid now shows.
            CurrentEditItemIndex = SelectedIndex;
            Tab_BoardItems.DataContext = miniBoard;
            DG_Mapping.IsReadOnly = IsReadOnly;
            DG_Mapping.ItemsSource = miniBoard.MiniBoardItems;
            // Parent machine choices for items: enabled devices first, then enabled barcode
            // readers, by DeviceID.
            var allParents = DeviceItems.Where(t => t.IsEnable).Select(t => t.DeviceID).Concat(DeviceCfgViewModel.BarcodeReaders.Where(t => t.IsEnable).Select(t => t.DeviceID)).ToList();
            if (!string.IsNullOrEmpty(miniBoard.MachineId))
            {
                // "this" is offered first only when the board has a MachineId; with enabled
                // devices A and B and a board MachineId set, the list is this, A, B.
                allParents.Insert(0, "this");
            }
            Col_ChildMainMachine.ItemsSource = allParents;
        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // Adding needs a current board; otherwise the click does nothing.
            var miniBoard = GetCurrentItem() as MiniBoardConfigViewModel;
            if (miniBoard != null)
            {
                var newItem = new MiniBoardItemViewModel
                {
                    ParentMachineId = miniBoard.MachineId
                };
                // With a current mapping row, the new item copies it: Key, Desc and Title go
                // through StringHelper.Increase, style, type and machine are copied, and LinkReg
                // and Paras are carried over through their string and JSON forms.
                if (DG_Mapping.GetCurrentItem() is MiniBoardItemViewModel current)
                {
                    newItem.Key = StringHelper.Increase(current.Key);
                    newItem.Desc = StringHelper.Increase(current.Desc);
                    newItem.Title = StringHelper.Increase(current.Title);
                    newItem.BoardStyle = current.BoardStyle;
                    newItem.MiniBoardItemType = current.MiniBoardItemType;
                    newItem.MachineId = current.MachineId;
                    newItem.LinkRegStr = current.LinkReg.ToString();
                    newItem.ParasJson = current.ParasJson;
                    var index = miniBoard.MiniBoardItems.IndexOf(current);
                    // Inserted directly after the copied row; without a current row the item is
                    // appended at the end.
                    miniBoard.MiniBoardItems.Insert(index + 1, newItem);

                }
                else
                {
                    miniBoard.MiniBoardItems.Add(newItem);
                }
                DG_Mapping.SelectedItem = newItem;
            }
        }

        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            await ImportData(e.OpenFileName);
        }

        protected override void OnRestore()
        {
            // After the base restore, the mapping grid is rebound to the selected board's items.
            base.OnRestore();
            if (SelectedItem is MiniBoardConfigViewModel miniBoard)
            {
                ReloadMappingItems(miniBoard);
            }
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Only boards in ItemsSource, i.e. those passing the group filter, are checked; a
            // non-empty string from MiniBoardCheck is the error text.
            var error = DeviceCfgViewModel.MiniBoardCheck(ItemsSource.OfType<MiniBoardConfigViewModel>());
            if (!string.IsNullOrEmpty(error))
            {
                // The message box owner falls back to the application's main window when no parent
                // Window is found.
                MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, error);
            }
            else
            {
                ((IApp)Application.Current).ShowToast("当前页面无错误", ControlStyle.Success, 1000);
            }
        }

        public override void Dispose()
        {
            // Clears the collection shared with deviceCfgViewModel, so its MiniBoards list is
            // emptied as well.
            _miniBoards.Clear();
        }

        private void Btn_Up_Click(object sender, RoutedEventArgs e)
        {
            DG_Mapping.MoveUp();
        }

        private void Btn_Down_Click(object sender, RoutedEventArgs e)
        {
            DG_Mapping.MoveDown();
        }

        private async void Btn_MappingImport_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            // The selected board is captured before the worker starts, so items go to that board
            // even if the selection changes meanwhile.
            var currentBoard = SelectedItem;
            if (currentBoard is MiniBoardConfigViewModel miniBoardConfig)
            {
                await Task.Run(() =>
                {
                    // Reads the sheet named by the mapping grid's ExportSheetName; a missing sheet
                    // ends the import with no message.
                    var sheet = ExcelHelper.GetSheet(e.OpenFileName, DG_Mapping.ExportSheetName);
                    if (sheet == null) { return; }
                    var models = ExcelHelper.GetImportData<MiniBoardImportModel>(sheet);

                    this.Dispatcher.Invoke(() =>
                    {
                        // The board's existing items are replaced, not merged.
                        miniBoardConfig.MiniBoardItems.Clear();
                        foreach (var model in models)
                        {
                            miniBoardConfig.MiniBoardItems.Add(model.ToMiniBoardItem());
                        }
                        // The grid is bound to the board's own MiniBoardItems, so later changes
                        // appear at once.
                        DG_Mapping.ItemsSource = miniBoardConfig.MiniBoardItems;
                        // Also refilters the board list, which rebinds the main grid to a new
                        // DisplayMiniBoards.
                        OnGroupFilterChange(SelectedGroups);
                    });
                });
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "请先选择一个简易看板配置项");
            }
        }

        private void TriggerTaskGrid_CurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {
            // When the current item is not a board, the mapping grid falls back to the first
            // displayed board if there is one, and otherwise keeps its previous binding.
            if (CurrentItem is MiniBoardConfigViewModel miniBoard)
            {
                ReloadMappingItems(miniBoard);
            }
            else
            {
                if(DisplayMiniBoards?.Count > 0 )
                {
                    ReloadMappingItems(DisplayMiniBoards.First());
                }
            }
        }
    }

}
