/*
 * Holds one record of a job run: the job's number and type, elapsed seconds, start and finish
 * times, next run time, success flag, message and creation details. Each property sets its private
 * field and calls the inherited OnPropertyChanged only when the incoming value differs, so
 * listeners hear only of real changes.
 */
using System;
using SCADA.CommonLib;

namespace LocalDB.DBModel
{
    /// <summary>
    ///  ORM 
    /// Sys_JobSchedulerExcuteLog
    /// </summary>
    public class Sys_JobSchedulerExcuteLog : ObservableObject
    {
        /// <summary>
        /// 主键
        /// </summary>
        private long _ID;
        /// <summary>
        /// _JobId_Int starts at 0 and is stored as given; the setter does no lookup or range check.
        /// </summary>
        private int _JobId_Int;
        /// <summary>
        ///  ，任务类型：Order(顺序执行)、Timer(定时执行)、UserDefine(用户策略)
        /// </summary>
        private string _JobType_Str;
        /// <summary>
        ///  ，单位是秒，耗时
        /// </summary>
        private decimal _ElapsedTime_Dec;
        /// <summary>
        ///  ，执行任务的起始时间
        /// </summary>
        private DateTime _ExcuteStartTime_Dt;
        /// <summary>
        ///  ，执行任务的结束时间
        /// </summary>
        private DateTime _ExcuteFinishTime_Dt;
        /// <summary>
        /// _NextExcuteTime_Dt starts at DateTime.MinValue until a caller assigns it.
        /// </summary>
        private DateTime _NextExcuteTime_Dt;
        /// <summary>
        ///  ，是否执行完成；若未超时，可以不存
        /// </summary>
        private bool _ExcuteResult_Bit;
        /// <summary>
        ///  ，执行结果的
        /// </summary>
        private string _Message_Str;
        /// <summary>
        /// _CreateUser_Str starts null and _CreateDate_Dt starts at DateTime.MinValue; neither is
        /// filled in automatically.
        /// </summary>
        private string _CreateUser_Str;
        private DateTime _CreateDate_Dt;
        /// <summary>
        /// 是否同步
        /// </summary>
        private bool _IsSync_Bit;

        /// <summary>
        /// ID starts at 0. The setter accepts any long, including negatives, and notifies only when
        /// the number changes.
        /// </summary>
        public long ID
        {
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;
                    this.OnPropertyChanged(nameof(ID));
                }
            }
        }

        public int JobId_Int
        {
            get { return _JobId_Int; }
            set
            {
                if (value != _JobId_Int)
                {
                    _JobId_Int = value;
                    this.OnPropertyChanged(nameof(JobId_Int));
                }
            }
        }

        /// <summary>
        /// JobType_Str is stored as given; no check limits it to particular type names.
        /// </summary>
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

        public decimal ElapsedTime_Dec
        {
            get { return _ElapsedTime_Dec; }
            set
            {
                // decimal != compares numeric value and ignores scale. Changing ElapsedTime_Dec
                // from 1.5m to 1.50m raises no notification and keeps the old 1.5m in the field.
                if (value != _ElapsedTime_Dec)
                {
                    _ElapsedTime_Dec = value;
                    this.OnPropertyChanged(nameof(ElapsedTime_Dec));
                }
            }
        }

        public DateTime ExcuteStartTime_Dt
        {
            get { return _ExcuteStartTime_Dt; }
            set
            {
                if (value != _ExcuteStartTime_Dt)
                {
                    _ExcuteStartTime_Dt = value;
                    this.OnPropertyChanged(nameof(ExcuteStartTime_Dt));
                }
            }
        }

        /// <summary>
        /// Start and finish times are set independently. Nothing here checks that
        /// ExcuteFinishTime_Dt is not earlier than ExcuteStartTime_Dt, or derives ElapsedTime_Dec
        /// from them.
        /// </summary>
        public DateTime ExcuteFinishTime_Dt
        {
            get { return _ExcuteFinishTime_Dt; }
            set
            {
                if (value != _ExcuteFinishTime_Dt)
                {
                    _ExcuteFinishTime_Dt = value;
                    this.OnPropertyChanged(nameof(ExcuteFinishTime_Dt));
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

        public bool ExcuteResult_Bit
        {
            get { return _ExcuteResult_Bit; }
            set
            {
                // ExcuteResult_Bit starts false, so a new record reads as not completed until a
                // caller sets it true.
                if (value != _ExcuteResult_Bit)
                {
                    _ExcuteResult_Bit = value;
                    this.OnPropertyChanged(nameof(ExcuteResult_Bit));
                }
            }
        }

        public string Message_Str
        {
            get { return _Message_Str; }
            set
            {
                // Message_Str is compared by text; replacing a message with an equal string raises
                // nothing.
                if (value != _Message_Str)
                {
                    _Message_Str = value;
                    this.OnPropertyChanged(nameof(Message_Str));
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
        /// IsSync_Bit starts false. Notifications fire only on a flip, so setting false on a new
        /// record is silent.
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
