/*
 * Holds the run statistics of a triggered task for display: first and last run time, total,
 * success and failure counts, next run time, an elapsed value and a message. Every setter raises
 * PropertyChanged only when the value really changes. IsSucceed is driven by the counters: raising
 * the failure count clears it, and raising the success count sets it. ExcuteMessage reads through
 * IsSucceed and shows a fixed success text while it is true.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Machine.ServerInspection;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using System;

namespace SCADA_DAQ.Plugin.Machine.TriggerTask
{
    /// <summary>
    /// Properties with AutoViewProperty carry a display caption. TotalExcuteCount, IsSucceed,
    /// NextExcuteTime and Elapsed carry none.
    /// </summary>
    public class TriggerTaskMonitor : ObservableObject
    {
        private DateTime _LastExcuteDate;
        [AutoViewProperty("最后执行时间")]
        public DateTime LastExcuteDate
        {
            get { return _LastExcuteDate; }
            set
            {
                if (value != _LastExcuteDate)
                {
                    _LastExcuteDate = value;
                    OnPropertyChanged("LastExcuteDate");
                }
            }
        }
        private DateTime _FirstExcuteDate;
        [AutoViewProperty("首次执行")]
        public DateTime FirstExcuteDate
        {
            get { return _FirstExcuteDate; }
            set
            {
                if (value != _FirstExcuteDate)
                {
                    _FirstExcuteDate = value;
                    OnPropertyChanged("FirstExcuteDate");
                }
            }
        }
        private long _TotalExcuteCount;
        public long TotalExcuteCount
        {
            get { return _TotalExcuteCount; }
            set
            {
                if (value != _TotalExcuteCount)
                {
                    _TotalExcuteCount = value;
                    OnPropertyChanged("TotalExcuteCount");
                }
            }
        }
        private long _ExcuteFailCount;
        [AutoViewProperty("失败次数")]
        public long ExcuteFailCount
        {
            get { return _ExcuteFailCount; }
            set
            {
                if (value != _ExcuteFailCount)
                {
                    // Only an increase marks a failure. Lowering the count, for example a reset to
                    // 0, leaves IsSucceed as it was.
                    if (value > _ExcuteFailCount)
                    {
                        IsSucceed = false;
                    }
                    _ExcuteFailCount = value;
                    OnPropertyChanged("ExcuteFailCount");
                }
            }
        }
        private long _ExcuteSucceddCount;
        [AutoViewProperty("成功次数")]
        public long ExcuteSucceedCount
        {
            get { return _ExcuteSucceddCount; }
            set
            {
                if (value != _ExcuteSucceddCount)
                {
                    // The counter that rose last decides IsSucceed. A failure count going from 2
                    // to 3 sets it false, and a success count going from 5 to 6 afterwards sets it
                    // true again.
                    if (value > _ExcuteSucceddCount)
                    {
                        IsSucceed = true;
                    }
                    _ExcuteSucceddCount = value;
                    OnPropertyChanged("ExcuteSucceedCount");
                }
            }
        }
        private bool _IsSucceed;
        public bool IsSucceed
        {
            get { return _IsSucceed; }
            set
            {
                if (value != _IsSucceed)
                {
                    _IsSucceed = value;
                    OnPropertyChanged("IsSucceed");
                }
            }
        }
        private DateTime? _NextExcuteTime;
        public DateTime? NextExcuteTime
        {
            get { return _NextExcuteTime; }
            set
            {
                if (value != _NextExcuteTime)
                {
                    _NextExcuteTime = value;
                    OnPropertyChanged("NextExcuteTime");
                }
            }
        }
        private long _Elapsed;
        public long Elapsed
        {
            get { return _Elapsed; }
            set
            {
                if (value != _Elapsed)
                {
                    _Elapsed = value;
                    OnPropertyChanged("Elapsed");
                }
            }
        }
        private string _ExcuteMessage;
        [AutoViewProperty("消息")]
        public string ExcuteMessage
        {
            // While IsSucceed is true, the getter returns the fixed text 执行成功 and hides the stored
            // message. The stored text shows again once a failure increment sets IsSucceed false.
            get { return IsSucceed ? "执行成功" : _ExcuteMessage; }
            set
            {
                if (value != _ExcuteMessage)
                {
                    _ExcuteMessage = value;
                    OnPropertyChanged("ExcuteMessage");
                }
            }
        }
    }
}
