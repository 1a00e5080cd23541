/*
 * Edits a device's data dictionary in a grid bound directly to the view model's DictionaryItems
 * collection, so adds, removals and imports change that shared collection. The second constructor
 * wires the collection, drag-and-drop import and row-delete handling, while the parameterless one
 * only loads the XAML. Deleting drops unsaved rows but only flags saved ones. Import reads an
 * Excel sheet on a worker thread and replaces the rows on the UI thread, and the OK button runs
 * the view model's validation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA_DAQ.Plugin.MachineUI.DataDictionary;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    public partial class UctDataDicGrid : BaseEditGrid
    {
        /// <summary>
        /// Same instance as DeviceCfgViewModel.DictionaryItems, not a copy, and it stays null if
        /// only the parameterless constructor runs.
        /// </summary>
        private readonly ObservableCollection<DictionaryItemViewModel> dicItems;
        public UctDataDicGrid()
        {
            InitializeComponent();
        }
        public UctDataDicGrid(DeviceCfgViewModel deviceCfgViewModel, bool isReadOnly) : this()
        {
            HelpUrl = "";
            try
            {
                DeviceCfgViewModel = deviceCfgViewModel;
                dicItems = DeviceCfgViewModel.DictionaryItems;
                ItemsSource = dicItems;

                FileDragDropHander = FileDrapImport;
                BeginRowDelete += UctAnnotationDataGrid_BeginRowDelete;

                IsReadOnly = isReadOnly;

                // Clears the modified flag on every loaded row so the grid starts with no pending
                // edits.
                foreach (var dicItem in dicItems)
                {
                    dicItem.IsModified = false;
                }
                ExportSheetName = "数据字典";
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }


        private void UctAnnotationDataGrid_BeginRowDelete(object sender, DataGridRowDeletedEventArgsEx e)
        {
            // The grid's own removal is cancelled and this handler decides per item instead.
            e.Cancel = true;
            //处理删除数据
            if (e.DeletedItems == null)
                return;

            for (int i = e.DeletedItems.Count - 1; i >= 0; i--)
            {
                if (e.DeletedItems[i] is DictionaryItemViewModel item)
                {
                    // Rows never saved (IsNewItem) leave the collection outright, while saved rows
                    // stay in it flagged IsDeleted.
                    if (item.IsNewItem)
                    {
                        dicItems.Remove(item);
                    }
                    else
                    {
                        item.IsDeleted = true; //设置为删除状态
                    }
                }
            }
        }

        public override void CreateNew()
        {
            CreateDicItem();
        }

        public override void Copy()
        {
            if (GetCurrentItem() is DictionaryItemViewModel selectItem)
                CreateDicItem(selectItem);
        }
        private void CreateDicItem(DictionaryItemViewModel dicItem = null)
        {
            DictionaryItemViewModel virtParameterView;
            if (dicItem != null)
            {
                virtParameterView = dicItem.JsonClone();
                // The clone's Parent is assigned from the source row rather than taken from the
                // clone.
                virtParameterView.Parent = dicItem.Parent;
            }
            else
            {
                virtParameterView = new DictionaryItemViewModel();
            }

            dicItems.Add(virtParameterView);
            SelectedItem = virtParameterView;
        }


        /// <summary>
        /// Serves as the drag-and-drop handler, and the boolean import result is discarded.
        /// </summary>
        public async void FileDrapImport(string fileName)
        {
            await ImportData(fileName);
        }
        public override async Task<bool> ImportData(string fileName)
        {
            // The Excel read runs on a thread-pool task, and changes to the bound collection go
            // through Dispatcher.Invoke. Any exception returns false, while a null read leaves the
            // rows untouched yet still returns true.
            return await Task.Run(() =>
            {
                try
                {
                    List<DictionaryItemViewModel> dt = ExcelHelper.GetImportData<DictionaryItemViewModel>(fileName, ExportSheetName);
                    Dispatcher.Invoke(() =>
                    {
                        if (dt != null)
                        {
                            // Existing rows are removed one by one from the front until empty,
                            // then the imported rows are appended in file order.
                            while (dicItems.Count > 0)
                            {
                                dicItems.RemoveAt(0);
                            }

                            foreach (var t in dt)
                            {
                                dicItems.Add(t);
                            }
                        }
                    });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }
        private async void Btn_Import_Click(object sender, OpenFileButton.OpenFileButtonMouseEventArgs e)
        {
            await ImportData(e.OpenFileName);
        }


        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // A non-empty message is shown in a dialog owned by the enclosing window, or by the
            // main window if there is none. Null or empty text shows a success toast for 1000 ms.
            string info = DeviceCfgViewModel.DataDicCheck(dicItems);
            if (!string.IsNullOrEmpty(info))
            {
                MessageBox.Show(this.GetParentObject<Window>() ?? Application.Current.MainWindow, info);
                return;
            }
            (Application.Current as IApp).ShowToast($"当前页面无错误", ControlStyle.Success, 1000);
        }

    
   
        public override void Dispose()
        {
            BeginRowDelete -= UctAnnotationDataGrid_BeginRowDelete;
            // This also empties the view model's DictionaryItems, since it is the same collection.
            dicItems.Clear();
        }

    }
}
