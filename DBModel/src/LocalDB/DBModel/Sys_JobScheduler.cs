/*
 * Holds one scheduled job's settings and run state as an observable object: name, state, type,
 * parameter text, last and next run times, flags and creation details. Each property wraps a
 * private field. On assignment it stores the value and calls the inherited OnPropertyChanged only
 * when the new value differs from the stored one. The class performs no scheduling itself; it only
 * carries values between callers and whatever listens for changes.
 */
using System;
using SCADA.CommonLib;

namespace LocalDB.DBModel
{
    /// <summary>
    ///  ORM 
    /// Sys_JobScheduler
    /// </summary>
    public class Sys_JobScheduler : ObservableObject
    {
        /// <summary>
        /// Fields default to 0, null, false or DateTime.MinValue until assigned, so a new instance
        /// reports IsEnable_Bit and TriggerWhenStart_bit as false.
        /// </summary>
        private long _ID;
        /// <summary>
        ///  ,系统自动生成,比如SchedulerJOB_CancelTask，SchedulerJOB_ClearEventArchive
        /// </summary>
        private string _JobName_Str;
        /// <summary>
        ///  ，任务的状态
        /// </summary>
        private string _JobState_Str;
        /// <summary>
        ///  ，任务的类型，比如：Order、Timer、UserDefine
        /// </summary>
        private string _JobType_Str;
        /// <summary>
        /// _ExcutePolicy_Str, like the other string fields, starts null. Its contents are stored as
        /// given, with no parsing in this class.
        /// </summary>
        private string _ExcutePolicy_Str;
        /// <summary>
        ///  ，任务的参数，若是SQL，那么就是SQL语句；
        /// </summary>
        private string _JobParameter_Str;
        /// <summary>
        ///  ,上次执行的时间HH:mm:ss
        /// </summary>
        private DateTime _LastExcuteTime_Dt;
        /// <summary>
        ///  ，下次执行的时间HH:mm:ss
        /// </summary>
        private DateTime _NextExcuteTime_Dt;
        /// <summary>
        ///  ，描述任务的
        /// </summary>
        private string _JobDescribe_Str;
        /// <summary>
        /// Unlike the other _Str fields, _JobMessage_Str is typed object and can hold a value of
        /// any type.
        /// </summary>
        private object _JobMessage_Str;
        /// <summary>
        ///  ，任务启动之前自动执行一次任务
        /// </summary>
        private bool _TriggerWhenStart_bit;
        /// <summary>
        /// _IsEnable_Bit and _NeedRestart_Bit start false. A bool setter can only notify on a real
        /// flip between true and false.
        /// </summary>
        private bool _IsEnable_Bit;
        private bool _NeedRestart_Bit;
        /// <summary>
        /// 创建者
        /// </summary>
        private string _CreateUser_Str;
        /// <summary>
        /// 创建日期
        /// </summary>
        private DateTime _CreateDate_Dt;
        /// <summary>
        /// 是否同步
        /// </summary>
        private bool _IsSync_Bit;

        public long ID
        {
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;
                    // The field is updated before OnPropertyChanged runs, so handlers reading ID
                    // get the new value.
                    this.OnPropertyChanged(nameof(ID));
                }
            }
        }

        /// <summary>
        /// JobName_Str and the other string setters compare text by value, so reassigning an equal
        /// name from another source raises no notification.
        /// </summary>
        public string JobName_Str
        {
            get { return _JobName_Str; }
            set
            {
                if (value != _JobName_Str)
                {
                    _JobName_Str = value;
                    this.OnPropertyChanged(nameof(JobName_Str));
                }
            }
        }

        public string JobState_Str
        {
            get { return _JobState_Str; }
            set
            {
                if (value != _JobState_Str)
                {
                    _JobState_Str = value;
                    this.OnPropertyChanged(nameof(JobState_Str));
                }
            }
        }

        public string JobType_Str
        {
            get { return _JobType_Str; }
            set
            {
                if (value != _JobType_Str)
                {
                    _JobType_Str = value;
                    this.OnPropertyChanged(nameof(JobType_Str));
                }
            }
        }

        public string ExcutePolicy_Str
        {
            get { return _ExcutePolicy_Str; }
            set
            {
                if (value != _ExcutePolicy_Str)
                {
                    _ExcutePolicy_Str = value;
                    this.OnPropertyChanged(nameof(ExcutePolicy_Str));
                }
            }
        }

        public string JobParameter_Str
        {
            get { return _JobParameter_Str; }
            set
            {
                if (value != _JobParameter_Str)
                {
                    _JobParameter_Str = value;
                    this.OnPropertyChanged(nameof(JobParameter_Str));
                }
            }
        }

        /// <summary>
        /// LastExcuteTime_Dt and NextExcuteTime_Dt are full DateTime values and equality compares
        /// ticks. A change in date alone, with the same time of day, still counts as a change and
        /// notifies.
        /// </summary>
        public DateTime LastExcuteTime_Dt
        {
            get { return _LastExcuteTime_Dt; }
            set
            {
                if (value != _LastExcuteTime_Dt)
                {
                    _LastExcuteTime_Dt = value;
                    this.OnPropertyChanged(nameof(LastExcuteTime_Dt));
                }
            }
        }

        public DateTime NextExcuteTime_Dt
        {
            get { return _NextExcuteTime_Dt; }
            set
            {
                if (value != _NextExcuteTime_Dt)
                {
                    _NextExcuteTime_Dt = value;
                    this.OnPropertyChanged(nameof(NextExcuteTime_Dt));
                }
            }
        }

        public string JobDescribe_Str
        {
            get { return _JobDescribe_Str; }
            set
            {
                if (value != _JobDescribe_Str)
                {
                    _JobDescribe_Str = value;
                    this.OnPropertyChanged(nameof(JobDescribe_Str));
                }
            }
        }

        public object JobMessage_Str
        {
            get { return _JobMessage_Str; }
            set
            {
                // Because the field is object, != here compares references. Assigning a second
                // string instance with the same text, or an int 5 boxed anew, counts as a change
                // and raises a notification, while assigning the very same reference does not.
                if (value != _JobMessage_Str)
                {
                    _JobMessage_Str = value;
                    this.OnPropertyChanged(nameof(JobMessage_Str));
                }
            }
        }

        public bool TriggerWhenStart_bit
        {
            get { return _TriggerWhenStart_bit; }
            set
            {
                if (value != _TriggerWhenStart_bit)
                {
                    _TriggerWhenStart_bit = value;
                    this.OnPropertyChanged(nameof(TriggerWhenStart_bit));
                }
            }
        }

        public bool IsEnable_Bit
        {
            get { return _IsEnable_Bit; }
            set
            {
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;
                    this.OnPropertyChanged(nameof(IsEnable_Bit));
                }
            }
        }

        public bool NeedRestart_Bit
        {
            get { return _NeedRestart_Bit; }
            set
            {
                if (value != _NeedRestart_Bit)
                {
                    _NeedRestart_Bit = value;
                    this.OnPropertyChanged(nameof(NeedRestart_Bit));
                }
            }
        }

        public string CreateUser_Str
        {
            get { return _CreateUser_Str; }
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    this.OnPropertyChanged(nameof(CreateUser_Str));
                }
            }
        }

        /// <summary>
        /// CreateDate_Dt is not set automatically on creation; it stays DateTime.MinValue until a
        /// caller assigns it.
        /// </summary>
        public DateTime CreateDate_Dt
        {
            get { return _CreateDate_Dt; }
            set
            {
                if (value != _CreateDate_Dt)
                {
                    _CreateDate_Dt = value;
                    this.OnPropertyChanged(nameof(CreateDate_Dt));
                }
            }
        }

        /// <summary>
        /// IsSync_Bit is a plain flag. Setting it to its current value raises nothing, so a
        /// listener sees only transitions, such as false to true once.
        /// </summary>
        public bool IsSync_Bit
        {
            get { return _IsSync_Bit; }
            set
            {
                if (value != _IsSync_Bit)
                {
                    _IsSync_Bit = value;
                    this.OnPropertyChanged(nameof(IsSync_Bit));
                }
            }
        }



    }
}
