/*
 * Abstract base for weighing devices. Both constructors bind the communication channel and the
 * numeric address, then register six readings that derived scales inherit: gross weight, net
 * weight, state, mode, data and unit. Subclasses fill these registers and call OnDataReceived to
 * notify subscribers.
 */
using SCADA.Comm;
using SCADA.Drive;
using System;

namespace SCADA.Instrument.Base
{
    /// <summary>
    /// 衡器基类
    /// </summary>
    public abstract class BaseScale : BaseDevice
    {
        /// <summary>
        /// 数据接收
        /// </summary>
        public event EventHandler<EventArgs> DataReceived;

        public BaseScale(IComm comm, int addr)
        {
            Comm = comm;
            DeviceAddress = addr;

            // Each key equals its RegName, so name lookups find these entries. The weights and
            // Data display as floats, the rest as strings.
            ListenReg.Add("GrossWeight", new RegInfo() { RegName = "GrossWeight", Comment = new RegAnnotation() { ViewType = RegViewType.Float, Annotation = "毛重" } });
            ListenReg.Add("NetWeight", new RegInfo() { RegName = "NetWeight", Comment = new RegAnnotation() { ViewType = RegViewType.Float, Annotation = "净重" } });
            ListenReg.Add("State", new RegInfo() { RegName = "State", Comment = new RegAnnotation() { ViewType = RegViewType.String, Annotation = "状态" } });
            ListenReg.Add("Model", new RegInfo() { RegName = "Model", Comment = new RegAnnotation() { ViewType = RegViewType.String, Annotation = "模式" } });
            ListenReg.Add("Data", new RegInfo() { RegName = "Data", Comment = new RegAnnotation() { ViewType = RegViewType.Float, Annotation = "数据" } });
            ListenReg.Add("Unit", new RegInfo() { RegName = "Unit", Comment = new RegAnnotation() { ViewType = RegViewType.String, Annotation = "单位" } });
        }
        /// <summary>
        /// int.Parse throws on a non-numeric address; a text address such as "3" reaches the int
        /// constructor as 3.
        /// </summary>
        public BaseScale(IComm comm, string addr) : this(comm, int.Parse(addr)) { }


        /// <summary>
        /// 触发衡器数据接收事件
        /// </summary>
        protected void OnDataReceived()
        {
            // The null-conditional call makes raising the event a no-op when nobody has
            // subscribed.
            DataReceived?.Invoke(this, new EventArgs());
        }

        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {
            ConnectState = e.ConnectState;
        }

        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return true;
        }


    }

}
