/*
 * Manages scheduled jobs stored in the Sys_JobScheduler table and keeps the running JobService in
 * step with them. Job classes come from plugin types deriving from BaseJob, and a row is linked to
 * its class by comparing its ClassName with each type's FullName. Every JobService call uses the
 * row's ID as a string key, so add, trigger, exists and delete all address the same job. Adding a
 * job, enabling a row or running a disabled one registers it with JobService at once. Edits and
 * imports only write the table, and Query reloads the grid after each change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Scheduler;
using SCADA_DAQ.Plugin.Core.SystemJob;

namespace SCADA_DAQ.Plugin.CoreUI.SystemJob
{
    [UctMenu("任务调度", Icon = "时钟")]
    public partial class UctFrmJobManage : BaseUctFrm
    {
        /// <summary>
        /// Display entries built from jobTypes; they fill the class picker of the new-job dialog.
        /// </summary>
        List<ClassDescription> serviceClasses { get; set; }

        /// <summary>
        /// Resolved in the field initializer, before the constructor body runs, so
        /// Application.Current must already implement IApp when this control is created.
        /// </summary>
        List<Type> jobTypes = (System.Windows.Application.Current as IApp).ServiceHost.GetPluginTypes<BaseJob>();

        public UctFrmJobManage()
        {
            InitializeComponent();
            serviceClasses = ClassDescription.GetClassDescriptions(jobTypes);
            DG_JobScheduler.SourceTable = Env.Sys_JobScheduler;
            DG_ExcuteDetail.SourceTable = Env.Sys_JobSchedulerExcuteLog;
            // The add action shows a blank JobViewModel in an AutoView whose Type field lists
            // serviceClasses; the callback passed to ShowChildWindow does the insert and returns
            // its result.
            OnAdd = o =>
            {
                var model = new JobViewModel();
                var av = new AutoView(model);
                av.SetDataContext("Type", serviceClasses, "Name", "ClassType");
                ShowChildWindow(av, "新建任务", () =>
                {
                    // Only the listed properties are written, and the out id receives the key of
                    // the inserted row.
                    var res = Env.Sys_JobScheduler.Insert(model, t => new { t.JobDesc, t.JobName, t.ExcutePolicy, t.ClassName, t.NextExcuteTime, t.JobParameter, t.TriggerWhenStart }, out object id);
                    // The new row's ID is the job key below (and for trigger/delete later).
                    model.ID = Convert.ToInt64(id);
                    Dispatcher.Invoke(() =>
                    {
                        // On success the grid is reloaded and the job is registered with
                        // JobService under its new ID; on failure the error is shown and nothing
                        // is registered.
                        if (res)
                        {
                            Dispatcher.Invoke(Query);
                            JobService.AddJob(model.Type, model.ID.ToString(), model.ExcutePolicy, model.JobParameter);
                        }
                        else
                        {
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, res.ErrorMessage.ToString());
                        }
                    });
                    return res;
                });
            };

            // Opens the same editor as a double-click on a row.
            var editBtn = new ToolBarButton()
            {
                ButtonKind = ButtonKind.属性
            };
            ToolBar.Items.Add(editBtn);
            editBtn.Click += EditBtn_Click;

            DG_JobScheduler.CurrentItemChanged += DG_JobScheduler_CurrentItemChanged;
            DG_JobScheduler.CellValueChange += DG_JobScheduler_CellValueChange;


            var importButton = new ToolBarOpenFile()
            {
                FileType = FileType.Excel07 | FileType.Excel
            };
            importButton.Click += ImportButton_Click;
            ToolBar.Items.Add(importButton);

            // Runs the selected job now, and CanExecuteFunc keeps the command disabled until a row
            // is selected.
            var editPlugin = new ToolBarButton()
            {
                ButtonKind = ButtonKind.启动,
                ButtonStyle = ControlStyle.Info,
                Title = "立即执行",
                Command = new DelegateCommand()
                {
                    CanExecuteFunc = o => DG_JobScheduler.CurrentItem != null,
                    ExecuteAction = async (o) =>
                    {
                        if (DG_JobScheduler.CurrentItem is DataRowView row)
                        {
                            var model = DataTableHelper.RowToT<JobViewModel>(row);

                            // A job that JobService already holds is simply triggered; otherwise
                            // the row is treated as disabled and the user is asked whether to
                            // enable it.
                            if (JobService.ExistsJob(model.ID.ToString()))
                            {
                                JobService.TriggerJob(model.ID.ToString());
                            }
                            else
                            {

                                if (MessageBox.Show("任务被禁用,是否启用任务并执行", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    // A stored ClassName that no loaded plugin type has is only
                                    // reported, and the row stays disabled.
                                    var item = jobTypes.Where(t => t.FullName == model.ClassName).FirstOrDefault();
                                    if (item == null)
                                    {
                                        MessageBox.Show($"没有找到任务类型:{model.ClassName}");
                                        return;
                                    }
                                    // The job must be added before TriggerJob can find it by ID.
                                    // The row is marked enabled, with a new state and an empty
                                    // message, only after both calls.
                                    JobService.AddJob(item, model.ID.ToString(), model.ExcutePolicy, model.JobParameter);
                                    JobService.TriggerJob(model.ID.ToString());
                                    Env.Sys_JobScheduler.Update($"ID={model.ID}", new UpdateItem("IsEnable_Bit", true),
                                        new UpdateItem("JobState_Str", "启动成功"),
                                        new UpdateItem("JobMessage_Str", ""));
                                }

                            }
                            await Query();
                        }
                    }
                }
            };


            var reStartButton = new ToolBarButton()
            {
                ButtonKind = ButtonKind.刷新,
                Title = "重启调度",
            };

            // The restart runs on a pool thread after a fixed 3000 ms pause while the busy
            // animation shows; the animation is hidden through the Dispatcher because the task is
            // not on the UI thread.
            reStartButton.Click += (s, e) =>
            {
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在重启,请稍后";
                Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(3000);
                    JobService.Instance.Restart();
                    Dispatcher.Invoke(() =>
                    {
                        AnimationConfig.Hide();
                    });
                });
            };

            ToolBar.Items.Add(editPlugin);
            ToolBar.Items.Add(reStartButton);
        }

        /// <summary>
        /// Reads JobViewModel rows from the chosen Excel file and inserts them into
        /// Sys_JobScheduler with ID as primary key. No JobService call is made, so this handler
        /// schedules nothing. A null list skips the insert, but the grid is still reloaded.
        /// </summary>
        private async void ImportButton_Click(object sender, ToolBarOpenFile.OpenFileButtonBouseEventArgs e)
        {
            var list = ExcelHelper.GetImportData<JobViewModel>(e.OpenFileName);
            if (list != null)
            {
                Env.LocalAppDB.Insert(list, "Sys_JobScheduler", primaryKeys: "ID");
            }
            await Query();

        }

        /// <summary>
        /// Reacts only to edits of the IsEnable_Bit column: true registers the row's class with
        /// JobService, and false deletes the job by ID. If no plugin type has the row's ClassName,
        /// First throws, the exception is logged and no job is added.
        /// </summary>
        private void DG_JobScheduler_CellValueChange(object sender, DataGridCellEditEndingEventArgsEx e)
        {
            if (e.Row.DataContext is DataRowView row && e.BindingPath == "IsEnable_Bit")
            {
                try
                {
                    var model = DataTableHelper.RowToT<JobViewModel>(row, true);
                    if ((bool)e.Value)
                    {
                        var item = jobTypes.Where(t => t.FullName == model.ClassName).First();
                        JobService.AddJob(item, model.ID.ToString(), model.ExcutePolicy, model.JobParameter);
                    }
                    else
                    {
                        // Removal is keyed by model.ID, like AddJob, ExistsJob and TriggerJob.
                        JobService.DeleteJob(model.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

            }
        }

        /// <summary>
        /// Shows the execution log of the selected job: at most 1000 rows whose JobId_Int equals
        /// the job's ID, newest CreateDate_Dt first.
        /// </summary>
        private void DG_JobScheduler_CurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {
            if (DG_JobScheduler.CurrentItem is DataRowView row)
            {
                var model = DataTableHelper.RowToT<JobViewModel>(row, true);
                DG_ExcuteDetail.DataSource = Env.Sys_JobSchedulerExcuteLog
                    .GetTopN(1000, $"JobId_Int={model.ID}", "CreateDate_Dt desc");
            }
        }

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            EditJobInfo();
        }

        protected override async Task Query()
        {
            await base.Query();
            DG_JobScheduler.DataSource = Env.Sys_JobScheduler.GetData();
        }

        private void DG_JobScheduler_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditJobInfo();
        }

        /// <summary>
        /// Edits the name, policy, description, next run time and parameter of the selected row.
        /// Type is looked up by ClassName so the editor can show it; FirstOrDefault leaves it null
        /// when no plugin type matches.
        /// </summary>
        private void EditJobInfo()
        {
            if (DG_JobScheduler.CurrentItem is DataRowView row)
            {
                var model = DataTableHelper.RowToT<JobViewModel>(row, true);
                model.Type = jobTypes.FirstOrDefault(t => t.FullName == model.ClassName);
                var av = new AutoView(model, "JobName", "ExcutePolicy", "JobDesc", "NextExcuteTime", "JobParameter");
                ShowChildWindow(av, "修改任务", () =>
                {
                    // Only these five columns are written, so ClassName and IsEnable_Bit keep
                    // their values. JobService is not called here, which is why the success
                    // message asks the user to restart the scheduler.
                    var res = Env.Sys_JobScheduler.Update($"ID={model.ID}", new UpdateItem("JobName_Str",model.JobName),
                        new UpdateItem("ExcutePolicy_Str", model.ExcutePolicy),
                        new UpdateItem("JobDescribe_Str",model.JobDesc),
                        new UpdateItem("JobParameter_Str",model.JobParameter),
                        new UpdateItem("NextExcuteTime_Dt",model.NextExcuteTime));
                    Dispatcher.Invoke(async () =>
                    {
                        if (res)
                        {
                            MessageBox.Show("任务参数已经修改,请重启调度服务");
                            await Query();
                        }
                        else
                        {
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, res.ErrorMessage.ToString());
                        }
                    });
                    return res;
                });
            }
        }

    }
}
