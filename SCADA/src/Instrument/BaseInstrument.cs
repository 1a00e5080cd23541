using System;
using SCADA.Comm;
using SCADA.Drive;
using SCADA.Instrument;

namespace SCADA.Instrument
{
    /// <summary>
    /// Base for instruments; the read, write, start and stop methods do nothing by default and are
    /// overridden per device.
    /// </summary>
    public abstract class BaseInstrument : BaseDevice
    {
        protected bool IsDisposed;
        public BaseInstrument(SCADA.Comm.IComm comm, int address)
        {
            this.Comm = comm;
            this.DeviceAddress = address;
            // Subscribes in the constructor; nothing here unsubscribes, so the handler stays
            // attached to comm.
            // 009's configuration tools create the instrument without a link.
            if (comm != null)
                comm.DataReceived += this.Comm_DataReceived;
        }

        protected virtual void Comm_DataReceived(object sender, DataReceivedEventArg e)
        {
        }

        /// <summary>
        /// 参数接收
        /// </summary>
        public event EventHandler<InstrumentParaReceivedEventArgs> ParaReceived;

        /// <summary>
        /// 触发参数接收事件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameter"></param>
        protected virtual void OnParaReceived<T>(T parameter) where T : InstrumentResponsePara
        {
            // Wraps any InstrumentResponsePara in the non-generic event args.
            ParaReceived?.Invoke(this, new InstrumentParaReceivedEventArgs { Response = parameter });
        }

        /// <summary>
        /// 读参数
        /// </summary>
        /// <param name="para">用于表示其他额外参数(值为空表示读所有参数)</param>
        public virtual InstrumentResponsePara ReadParameter(InstrumentRequestPara para)
        {
            // Null means "not supported" for instruments that do not override this.
            return null;
        }

        /// <summary>
        /// 读结果
        /// </summary>
        /// <param name="para">用于表示读取结果的参数(值为空表示读所有结果)</param>
        public virtual InstrumentResponsePara ReadResult(InstrumentRequestPara para)
        {
            return null;
        }
        public virtual TResponse ReadParameter<TResponse>()
        {
            return default(TResponse);
        }
        public override void Dispose()
        {
            IsDisposed = true;
            base.Dispose();
        }
        /// <summary>
        /// 启动限流器
        /// </summary>
        /// <param name="para">启动参数</param>
        /// <returns>是否成功</returns>
        public virtual bool Start(InstrumentRequestPara para)
        {
            // False means the instrument does not support starting unless overridden.
            return false;
        }

        /// <summary>
        /// 停止限流器
        /// </summary>
        /// <param name="para">用于表示结果保存方式的参数(若值为空则模井参数设定中的为初始值)</param>
        /// <returns>是否成功</returns>
        public virtual bool Stop(InstrumentRequestPara para)
        {
            return false;
        }

        /// <summary>
        /// 设置参数（注意设置是有针对性的，如写膨胀系数不会去设置误差限）
        /// </summary>
        /// <param name="para">参数设置参数（值为空不执行任何操作）</param>
        /// <returns></returns>
        public virtual bool WritePara(InstrumentRequestPara para)
        {
            return false;
        }


        /// <summary>
        /// 单点不回设寄存器
        /// </summary>
        /// <param name="regName"></param>
        /// <param name="params"></param>
        /// <returns></returns>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            // Reports success without writing anything.
            return true;
        }

    }


}
