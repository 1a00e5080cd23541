/*
 * Backs one row of the Sys_JobScheduler table as an editable, change-notifying record of a
 * scheduled job. Assigning Type is the entry point. It creates instances of the job class to fill
 * in a default name and execution policy, and it always sets ClassName and ConfigType, the
 * parameter class. Setting ExcutePolicy recomputes NextExcuteTime through QuartzHelper, whether
 * the value is typed, loaded or returned by the cron editor. The two commands built in the
 * constructor open modal editors and write their results back through the same setters, so the
 * computed fields and change events follow every edit.
 */
namespace SCADA_DAQ.Plugin.CoreUI.SystemJob
{
    using SCADA.CommonCtrl;
    using SCADA.CommonCtrl.Wpf;
    using SCADA.CommonCtrl.WpfControl;
    using SCADA.CommonCtrl.WpfWindow;
    using SCADA.CommonLib;
    using SCADA.CommonLib.Helper;
    using SCADA.CommonLib.Scheduler;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;

    /// <summary>
    /// Each Column attribute below names the table column its property is stored under.
    /// </summary>
    [Table("Sys_JobScheduler")]
    public class JobViewModel : ObservableObject
    {
        private Type _ConfigType;
        private long _ID;
        private DelegateCommand _PolicyEidtCmd;
        private DelegateCommand _ParaEditCommand;
        /// <summary>
        /// Starts as true for every new instance; nothing in this class reads or changes it
        /// afterwards.
        /// </summary>
        private bool _NeedRestart_Bit = true;
        private Type _Type;
        private string _JobName;
        private string _ExcutePolicy;
        private string _JobDesc;
        private DateTime? _LastExcuteTime;
        private DateTime? _NextExcuteDate;
        private bool _IsEnable;
        private bool _TriggerWhenStart;
        private string _JobParameter;

        public JobViewModel()
        {
            // Opens the cron editor prefilled with the current ExcutePolicy. The new string is
            // written back only when the dialog returns true. A null result counts as false
            // through GetValueOrDefault, so closing the dialog leaves the policy alone. Writing
            // through the setter also refreshes NextExcuteTime.
            this.PolicyEidtCmd = new DelegateCommand
            {
                ButtonKind = ButtonKind.Setting,
                ButtonStyle = ControlStyle.Default,
                DisplayModel = DisplayModel.Text,
                Title = "修改执行计划",
                CanExecuteFunc = o => true,
                ExecuteAction = delegate (object o) {
                    CronConfigView childContent = new CronConfigView {
                        Height = 618.0,
                        Width = 1000.0
                    };
                    childContent.SetCronStr(this.ExcutePolicy);
                    if (new FrmInputForm { Content = childContent, Title = "编辑执行策略" }.ShowDialog().GetValueOrDefault())
                    {
                        this.ExcutePolicy = childContent.CronStr;
                    }
                }
            };
            // Edits JobParameter as an object of ConfigType rather than as raw text. A null or
            // empty parameter starts from a fresh default instance; otherwise the stored JSON is
            // deserialized into that type. The edited object is serialized back only on a true
            // dialog result, and the command is enabled only while ConfigType is non-null, which
            // the Type setter arranges.
            this.ParaEditCommand = new DelegateCommand(delegate {
                ObservableObject fromObj;
                if (string.IsNullOrEmpty(this.JobParameter))
                {
                    fromObj = (ObservableObject) Activator.CreateInstance(this.ConfigType);
                }
                else
                {
                    fromObj = (ObservableObject) JsonHelper.JsonDeserialize(this.JobParameter, this.ConfigType);
                }
                if (new AutoView(fromObj).ShowDialog("任务参数设置").GetValueOrDefault())
                {
                    this.JobParameter = JsonHelper.JsonSerialize<ObservableObject>(fromObj);
                }
            }, () => this.ConfigType != null) { 
                ButtonKind = ButtonKind.Parameter,
                DisplayModel = DisplayModel.Text
            };
        }

        /// <summary>
        /// Read from the job class's JobParameterType member when Type is set; ParaEditCommand uses
        /// it both to create and to deserialize parameter objects.
        /// </summary>
        public Type ConfigType
        {
            get => 
                this._ConfigType;
            set
            {
                if (value != this._ConfigType)
                {
                    this._ConfigType = value;
                    base.OnPropertyChanged("ConfigType");
                }
            }
        }

        public long ID
        {
            get => 
                this._ID;
            set
            {
                if (value != this._ID)
                {
                    this._ID = value;
                    base.OnPropertyChanged("ID");
                }
            }
        }

        public DelegateCommand PolicyEidtCmd
        {
            get => 
                this._PolicyEidtCmd;
            set
            {
                if (!ReferenceEquals(value, this._PolicyEidtCmd))
                {
                    this._PolicyEidtCmd = value;
                    base.OnPropertyChanged("PolicyEidtCmd");
                }
            }
        }

        public DelegateCommand ParaEditCommand
        {
            get => 
                this._ParaEditCommand;
            set
            {
                if (!ReferenceEquals(value, this._ParaEditCommand))
                {
                    this._ParaEditCommand = value;
                    base.OnPropertyChanged("ParaEditCommand");
                }
            }
        }

        public bool NeedRestart_Bit
        {
            get => 
                this._NeedRestart_Bit;
            set
            {
                if (value != this._NeedRestart_Bit)
                {
                    this._NeedRestart_Bit = value;
                    base.OnPropertyChanged("NeedRestart_Bit");
                }
            }
        }

        /// <summary>
        /// A non-null type is instantiated and cast to BaseJob, so it must derive from BaseJob and
        /// have a public parameterless constructor. JobName and ExcutePolicy are filled only while
        /// still empty, so earlier values survive; ClassName and ConfigType are always overwritten.
        /// Setting null raises the change event but leaves the derived fields as they were.
        /// </summary>
        [AutoViewProperty("任务类型", StringType=StringType.None, Icon="CallMerge"), Required]
        public Type Type
        {
            get => 
                this._Type;
            set
            {
                if (value != this._Type)
                {
                    this._Type = value;
                    base.OnPropertyChanged("Type");
                    if (this._Type != null)
                    {
                        BaseJob job = (BaseJob) Activator.CreateInstance(this._Type);
                        if (string.IsNullOrEmpty(this.JobName))
                        {
                            IEnumerable<DisplayNameAttribute> customAttributes = this._Type.GetCustomAttributes<DisplayNameAttribute>();
                            // Uses the first DisplayNameAttribute on the job class; when there is
                            // none, JobName becomes null.
                            this.JobName = (customAttributes == null) ? null : customAttributes.FirstOrDefault<DisplayNameAttribute>()?.DisplayName;
                        }
                        if (string.IsNullOrEmpty(this.ExcutePolicy))
                        {
                            // The job instance supplies its own default policy; assigning it here
                            // also runs the NextExcuteTime calculation.
                            this.ExcutePolicy = job.ExcutePolicy;
                        }
                        this.ClassName = this._Type.FullName;
                        // A second, separate instance is read by reflection path; the value must
                        // be a Type or null for the cast to succeed.
                        this.ConfigType = (Type) ReflectionHelper.GetValueByPath(Activator.CreateInstance(this._Type), "JobParameterType");
                    }
                }
            }
        }

        /// <summary>
        /// Set from Type.FullName; as an auto-property it raises no change event, unlike the
        /// others.
        /// </summary>
        [Column("JobType_Str")]
        public string ClassName { get; set; }

        [AutoViewProperty("任务名称", Icon="FormatListNumbered"), Column("JobName_Str"), Required]
        public string JobName
        {
            get => 
                this._JobName;
            set
            {
                if (value != this._JobName)
                {
                    this._JobName = value;
                    base.OnPropertyChanged("JobName");
                }
            }
        }

        /// <summary>
        /// CommandBindingPath names PolicyEidtCmd as a string, so renaming that property detaches
        /// the editor button.
        /// </summary>
        [AutoViewProperty("执行策略", CommandBindingPath="PolicyEidtCmd", Icon="PlaylistPlay"), Column("ExcutePolicy_Str"), Required]
        public string ExcutePolicy
        {
            get => 
                this._ExcutePolicy;
            set
            {
                if (value != this._ExcutePolicy)
                {
                    this._ExcutePolicy = value;
                    base.OnPropertyChanged("ExcutePolicy");
                    // A policy that the helper cannot parse shows as an empty next-run time
                    // instead of letting the exception escape the setter.
                    try
                    {
                        // Only one upcoming time is requested, and it is converted from its offset
                        // to local time for display.
                        DateTimeOffset offset = QuartzHelper.GetNextExcuteTime(value, 1).FirstOrDefault<DateTimeOffset>();
                        this.NextExcuteTime = new DateTime?(offset.LocalDateTime);
                    }
                    catch (Exception)
                    {
                        this.NextExcuteTime = null;
                    }
                }
            }
        }

        [AutoViewProperty("任务描述", Icon="FileAlertOutline"), Column("JobDescribe_Str")]
        public string JobDesc
        {
            get => 
                this._JobDesc;
            set
            {
                if (value != this._JobDesc)
                {
                    this._JobDesc = value;
                    base.OnPropertyChanged("JobDesc");
                }
            }
        }

        [Column("LastExcuteTime_Dt")]
        public DateTime? LastExcuteTime
        {
            get => 
                this._LastExcuteTime;
            set
            {
                DateTime? nullable = value;
                DateTime? nullable2 = this._LastExcuteTime;
                // True when exactly one side is null, or when both hold values that differ; two
                // nulls count as equal. So going from null to a date raises the event, while the
                // same date set twice does not.
                if ((nullable.HasValue == nullable2.HasValue) ? ((!nullable.HasValue || (nullable.GetValueOrDefault() == nullable2.GetValueOrDefault())) ? false : true) : true)
                {
                    this._LastExcuteTime = value;
                    base.OnPropertyChanged("LastExcuteTime");
                }
            }
        }

        /// <summary>
        /// Read-only in the editor and recomputed whenever ExcutePolicy changes.
        /// </summary>
        [AutoViewProperty("下次执行", Icon="SkipNextOutline", IsReadOnly=true, StringFormat="yyyy/MM/dd dddd tt hh:mm:ss"), Column("NextExcuteTime_Dt")]
        public DateTime? NextExcuteTime
        {
            get => 
                this._NextExcuteDate;
            set
            {
                DateTime? nullable = value;
                DateTime? nullable2 = this._NextExcuteDate;
                // Uses the same null-aware comparison as LastExcuteTime.
                if ((nullable.HasValue == nullable2.HasValue) ? ((!nullable.HasValue || (nullable.GetValueOrDefault() == nullable2.GetValueOrDefault())) ? false : true) : true)
                {
                    this._NextExcuteDate = value;
                    base.OnPropertyChanged("NextExcuteTime");
                }
            }
        }

        [Column("IsEnable_Bit")]
        public bool IsEnable
        {
            get => 
                this._IsEnable;
            set
            {
                if (value != this._IsEnable)
                {
                    this._IsEnable = value;
                    base.OnPropertyChanged("IsEnable");
                }
            }
        }

        [AutoViewProperty("启动时触发", Icon="Material.CheckboxMarkedOutline"), Column("TriggerWhenStart_bit")]
        public bool TriggerWhenStart
        {
            get => 
                this._TriggerWhenStart;
            set
            {
                if (value != this._TriggerWhenStart)
                {
                    this._TriggerWhenStart = value;
                    base.OnPropertyChanged("TriggerWhenStart");
                }
            }
        }

        /// <summary>
        /// JSON text of the parameter object. It is read-only in the editor, so the editor changes
        /// it only through ParaEditCommand, named by string in CommandBindingPath.
        /// </summary>
        [AutoViewProperty("任务参数", Icon="设置", CommandBindingPath="ParaEditCommand", RowSpan=3, IsReadOnly=true), Column("JobParameter_Str")]
        public string JobParameter
        {
            get => 
                this._JobParameter;
            set
            {
                if (value != this._JobParameter)
                {
                    this._JobParameter = value;
                    base.OnPropertyChanged("JobParameter");
                }
            }
        }
    }
}
