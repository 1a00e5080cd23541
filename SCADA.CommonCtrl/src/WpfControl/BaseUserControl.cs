using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 用户控件基类: 关闭流程与后台周期任务(任务随控件可见而运行, 关闭时释放)
    /// </summary>
    public class BaseUserControl : UserControl
    {
        private readonly List<AdvanceTimer> timers = new List<AdvanceTimer>();

        public BaseUserControl()
        {
            IsVisibleChanged += (s, e) =>
            {
                // A task created with backgroundContinue=false runs only while the control is shown.
                lock (timers)
                    foreach (var timer in timers)
                        timer.IsActived = IsVisible && !IsClosed;
            };
        }

        public bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(this);

        public bool IsClosed { get; private set; }

        /// <summary>
        /// 关闭控件, 返回是否已关闭
        /// </summary>
        public virtual bool Close()
        {
            if (IsClosed)
            {
                return true;
            }
            CloseThis();
            return true;
        }

        /// <summary>
        /// 释放后台任务; 子类在此释放自身资源后调用 base
        /// </summary>
        protected virtual void CloseThis()
        {
            IsClosed = true;
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
        }

        /// <summary>
        /// 创建后台周期任务
        /// </summary>
        /// <param name="task">任务</param>
        /// <param name="cycleTime">周期(ms)</param>
        /// <param name="delayTime">首次延时(ms)</param>
        /// <param name="backgroundContinue">控件不可见时是否继续运行</param>
        /// <param name="taskName">任务名</param>
        public AdvanceTimer CreateBackGroundTask(Action task, int cycleTime, int delayTime = 0,
            bool backgroundContinue = false, string taskName = "")
        {
            var taskTimer = new AdvanceTimer(new ThreadStart(task), taskName, cycleTime, delayTime)
            { IsBackground = backgroundContinue, IsActived = IsVisible || backgroundContinue };
            lock (timers)
                timers.Add(taskTimer);
            return taskTimer;
        }
    }
}
