using System;
using System.Linq;
using SCADA.BarcodeReader;
using SCADA.Comm;
using SCADA_DAQ.Plugin.Machine.BarcodeConfig;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    /// <summary>
    /// 读码器设备基类:链路收到的报文解码成条码后发布
    /// </summary>
    public abstract class BaseBarcodeReaderMachine : BaseMachine
    {
        /// <summary>
        /// 读码器配置
        /// </summary>
        public BarcodeReaderConfig BarcodeReaderConfig => DeviceConfig as BarcodeReaderConfig;

        /// <summary>
        /// 收到条码
        /// </summary>
        public event EventHandler<BarcodeReceivedEventArgs> BarcodeUpdated;

        /// <summary>
        /// 最近一次条码
        /// </summary>
        public BarcodeReceivedEventArgs LastBarcode { get; private set; }

        protected BaseBarcodeReaderMachine(string id) : this(null, id)
        {
        }

        protected BaseBarcodeReaderMachine(MachineServer server, string id)
        {
            Parent = server;
            var device = CreateBaseDevice(id);
            if (device == null)
            {
                Log.Error(id + ",设备创建失败");
                return;
            }
            (Parent ?? MachineServer.GetInstance()).AddDevice(DeviceConfig.DeviceID, device);
            if (device.Comm != null)
            {
                device.Comm.DataReceived += (s, e) => OnBarCodeReceived(e);
            }
            device.BeginListen("", DeviceConfig.PollRate);
        }

        /// <summary>
        /// 报文解码:去掉起始符、结束符和过滤字符
        /// </summary>
        protected virtual void OnBarCodeReceived(DataReceivedEventArg e)
        {
            var decode = BarcodeReaderConfig?.BarcodeReadConfig;
            var data = e.ReceivedData.ToList();
            if (decode != null)
            {
                if (decode.StartChar != StartFlag.None && data.Count > 0 && data[0] == (byte)decode.StartChar)
                {
                    data.RemoveAt(0);
                }
            }
            string barcode = System.Text.Encoding.ASCII.GetString(data.ToArray()).TrimEnd('\r', '\n', (char)0x03);
            if (!string.IsNullOrEmpty(decode?.Filter))
            {
                barcode = barcode.Replace(decode.Filter, "");
            }
            if (string.IsNullOrEmpty(barcode))
            {
                return;
            }
            OnBarcodeUpdate(new BarcodeReceivedEventArgs()
            {
                TimeStamp = DateTime.Now,
                Barcode = barcode,
                OriginalData = e.ReceivedData.ToList(),
                DeviceId = DeviceID
            });
        }

        /// <summary>
        /// 发布条码
        /// </summary>
        public virtual void OnBarcodeUpdate(BarcodeReceivedEventArgs barcodeReceived)
        {
            LastBarcode = barcodeReceived;
            Log.Info($"【{DeviceID}】条码:{barcodeReceived.Barcode}");
            BarcodeUpdated?.Invoke(this, barcodeReceived);
        }
    }
}
