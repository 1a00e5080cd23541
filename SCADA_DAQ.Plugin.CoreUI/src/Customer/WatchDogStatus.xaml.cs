/*
 * A page that shows the watchdog service's details and the processes it watches. At construction
 * it reads the service info once into an AutoView and binds the grid to a collection. It also
 * registers Query as a named background task that refreshes that collection. Query fetches status
 * off the UI thread and merges it into the bound collection by index on the dispatcher. Rows are
 * updated in place, not replaced. Selecting a row shows that row's cached log queue in the log
 * list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SCADA.CommonLib;
using SCADA.CommonCtrl.Wpf;
using SCADA_DAQ.Plugin.Core.WatchDog;
using SCADA.CommonCtrl.WpfControl;
using System;
using SCADA.CommonLib.Runtime;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.CoreUI.Customer
{
    [UctMenu("看门狗状态", Icon = "Material.DogSide")]
    public partial class UctFrmWatchDogStatus : BaseUctFrm
    {
        /// <summary>
        /// Replaced in WatchDogInfoInit by whatever WatchDogHelper returns, which may be null.
        /// </summary>
        WatchDogInfo watchDogStatus = new WatchDogInfo();
        /// <summary>
        /// Bound to the grid once; Query only adds, updates or removes items, so the binding and
        /// row objects survive each refresh.
        /// </summary>
        private ObservableCollection<MonitorModel> WatchDogMinitorItems = new ObservableCollection<MonitorModel>();
        private MonitorConfig monitorConfig;
        public UctFrmWatchDogStatus()
        {
            InitializeComponent();
            base.ToolBar.Visibility = Visibility.Collapsed;
            // Assigned before the 0-delay poll below can read it.
            monitorConfig = (Application.Current as IApp).MonitorConfig;
            base.CreateBackGroundTask(() =>
            {
                Query();
            }, 10000,0 , false, "WatchDogStatus");
            // The info panel is built once here; only the monitor grid is refreshed by the
            // background task.
            WatchDogInfoInit();
            watchDogStatusGrid.ItemsSource = WatchDogMinitorItems;
            this.FirstLoaded += UctFrmWatchDogStatus_FirstLoaded;
        }

        private void UctFrmWatchDogStatus_FirstLoaded(object sender, EventArgs e)
        {
            // Hooked on first load rather than in the constructor, so selection changes are only
            // handled once the grid is loaded.
            watchDogStatusGrid.CurrentItemChanged += WatchDogStatusGrid_CurrentItemChanged; ;
        }

        private void WatchDogStatusGrid_CurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {
            var selectItem = e.CurrentItem as MonitorModel;
            // A row without cached entries clears the list instead of showing an empty queue. The
            // list keeps the queue object taken at selection time, so it only switches to a newer
            // queue when the selection changes.
            if(selectItem != null&&selectItem.cacheQueue.Count > 0)
            {
                watchDogLogList.ItemsSource = selectItem?.cacheQueue;
            }else
            {
                watchDogLogList.ItemsSource = null;
            }
        }

        void WatchDogInfoInit()
        {
            watchDogStatus = WatchDogHelper.GetWatchDogInfo();
            // When the service is not reachable the user is told, and the AutoView below is still
            // built with the null result.
            if (watchDogStatus != null) watchDogStatus.RunStatus = "运行中";
            else MessageBox.Show("watchdog 服务没有启动");
            AutoView autoView = new AutoView(watchDogStatus, new string[] { "AppPath", "Port", "StartTime", "WatchDogVersion", "LogKeepDays", "EnableSwagger", "RunStatus" }, 4);
            watchDogInfoGroup.Content = autoView;
        }

        protected override Task Query()
        {
            // When monitoring is turned off in MonitorConfig, nothing is fetched and the grid
            // keeps its last contents.
            if (!monitorConfig.UseMonitor)
            {
                return Task.CompletedTask;
            }
            return Task.Run(() =>
            {
                //获取进程信息
                var data = WatchDogHelper.GetWatchDogStatus();
                if (data != null)
                {
                    Dispatcher.Invoke(() =>
                    {
                        var removeData = new List<MonitorModel>();
                        // Merges by position over the longer of the two lists. Example: 3 rows
                        // shown and 2 returned means rows 0 and 1 are updated and row 2 is
                        // removed. With 1 shown and 2 returned, row 0 is updated and the second
                        // result is appended.
                        for (int i = 0; i < Math.Max(data.Count, WatchDogMinitorItems.Count); i++)
                        {
                            if ((i >= data.Count) && (i < WatchDogMinitorItems.Count))
                            {
                                removeData.Add(WatchDogMinitorItems[i]);
                            }
                            else if ((i < data.Count) && (i >= WatchDogMinitorItems.Count))
                            {
                                WatchDogMinitorItems.Add(data[i]);
                            }
                            else
                            {
                                SCADA.CommonLib.Helper.ReflectionHelper.Update(WatchDogMinitorItems[i], data[i]);
                                // The fetched cacheQueue reference is assigned separately after
                                // the reflection copy, so the row points at the new queue.
                                WatchDogMinitorItems[i].cacheQueue = data[i].cacheQueue;
                            }
                        }
                        // Removal is deferred to after the loop because removing inside it would
                        // shift the indexes the loop compares against.
                        foreach (var item in removeData)
                        {
                            WatchDogMinitorItems.Remove(item);
                        }
                    });
                }
            });
        }
    }
}
