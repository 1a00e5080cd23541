using SCADA.Comm;
using System;
using System.Collections.Generic;

namespace SCADA.Drive.UPTON.K80
{
    /// <summary>
    /// LT-Link 检测结果 (parsed by name from the result line)
    /// </summary>
    public enum LT_LinkResultType
    {
        PASS,
        FAIL,
    }

    /// <summary>
    /// LT-Link 过程数据的传感器 (parsed by name from the line's first field, without ':')
    /// </summary>
    public enum LT_LinkSensorType
    {
        P,
        DP,
    }

    /// <summary>
    /// K80 工作模式
    /// </summary>
    public enum LT_Link_K80WorkModel
    {
        DPD,
        VDPD,
    }

    public class LTRegInfo
    {
        public string RegName { get; set; }

        public string Desc { get; set; }

        public int Address { get; set; }

        public string Unit { get; set; }
    }

    public class LT_LinkProcessDataReceivedEventArgs<T> : EventArgs
    {
        public T ProcessData { get; set; }
    }

    public class LT_LinkTestCompletedEventArgs<TR, TP> : EventArgs
    {
        public TR Result { get; set; }

        public List<TP> ProcessData { get; set; }
    }

    /// <summary>
    /// LT-Link 检漏仪基类: 运行/调试标志寄存器, 开始与停止; 测试数据由设备主动以文本行上报
    /// </summary>
    public abstract class BaseLT_Link : VirtualDevice
    {
        public const string Tag_RUNNING = "RUNNING";

        public const string Tag_DEBUG = "DEBUG";

        protected BaseLT_Link(IComm comm, int addr) : base(comm, addr)
        {
            ListenReg.Add(Tag_RUNNING, new RegInfo
            {
                RegName = Tag_RUNNING,
                RegKind = RegKind.Memnory,
                Comment = new RegAnnotation { Variable = Tag_RUNNING, RegKind = RegKind.Memnory, Annotation = "运行中" },
                Value = 0,
            });
            ListenReg.Add(Tag_DEBUG, new RegInfo
            {
                RegName = Tag_DEBUG,
                RegKind = RegKind.Memnory,
                Comment = new RegAnnotation { Variable = Tag_DEBUG, RegKind = RegKind.Memnory, Annotation = "调试(显示收到的数据)" },
                Value = 0,
            });
        }

        /// <summary>
        /// 开始一次检测; 结果通过事件返回
        /// </summary>
        public abstract bool Start();

        /// <summary>
        /// 开始前的准备: 通信可用时清掉接收缓冲中遗留的数据
        /// </summary>
        protected virtual bool OnStart()
        {
            if (Comm == null || !Comm.RouteOK())
            {
                Log?.Error("通信不可用,无法开始检测");
                return false;
            }
            while (Comm.BytesToRead() > 0 && Comm.ReceiveByte() != null)
            {
            }
            return true;
        }

        public virtual void Stop()
        {
            ListenReg[Tag_RUNNING].Value = 0;
        }
    }
}
