using SCADA;
using SCADA.BarcodeReader;
using SCADA.Comm;
using SCADA.CommonLib;
using System;
using System.ComponentModel;
using System.Linq;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    /// <summary>
    /// 六面扫读码器
    /// </summary>
    [DisplayName("六面扫读码器")]
    public class SixPannelBarcodeReader : BaseBarcodeReaderMachine
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="id"></param>
        public SixPannelBarcodeReader(string id) : base(id)
        {
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="server"></param>
        /// <param name="id"></param>
        public SixPannelBarcodeReader(MachineServer server, string id) : base(server, id)
        {
        }

        /// <summary>
        /// 收到条码
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBarCodeReceived(DataReceivedEventArg e)
        {
            try
            {
                Log.Debug($"【{DeviceConfig.DeviceID}】收到条码:{e.ReceiveMsg}");
                // Only the first comma-separated field is inspected. A field shorter than five
                // characters makes Substring throw, and the catch then logs the error without
                // raising an update.
                var arr = e.ReceivedData.ListToString().Split(',');
                var msgPayload = arr[0].Substring(5);
                // The update carries the payload and a new list built from the received
                // data, so later changes to that list do not reach it.
                OnBarcodeUpdate(new SCADA.BarcodeReader.BarcodeReceivedEventArgs()
                {
                    TimeStamp = DateTime.Now,
                    Barcode = msgPayload,
                    OriginalData = e.ReceivedData.Select(t => t).ToList(),
                    DeviceId = this.DeviceID
                });
            }
            catch (Exception ex)
            {
                //条码格式转换异常
                Log.Error($"{ex}");
            }
        }
    }
}
