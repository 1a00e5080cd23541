/*
 * Receives barcodes scanned on remote clients and routes them locally. Start registers this
 * instance with RpcService before starting. Each BarcodeScanned call feeds the matching
 * SampleBarcodeReader, if any, then raises BarCodeReceived and records the model in a short
 * history that BarcodeScannedQuery pages through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using SCADA.BarcodeReader;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.Device;
using System.Text;

namespace SCADA_DAQ.Plugin.Machine
{
    [DisplayName("远程扫码服务")]
    public class RemoteScanerServer : BaseService
    {

        private static RemoteScanerServer _instance = null;

        public override ObservableObject ServiceConfig { get; set; }

        public override Type ConfigType
        {
            get { return null; }
        }

        public static RemoteScanerServer Instance
        {
            get
            {
                // Created on first access; the private constructor also stores itself if no
                // instance exists yet.
                return _instance ?? (_instance = new RemoteScanerServer());
            }
        }

        public event EventHandler<BarcodeReceivedEventArgs> BarCodeReceived;
        /// <summary>
        /// Newest first, holding at most ten entries as trimmed by BarcodeScanned.
        /// </summary>
        List<BarcodeModel> barcodeModels = new List<BarcodeModel>();
        private RemoteScanerServer() :
            base()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        public override bool Start()
        {
            SCADA.CommonLib.Service.RpcService.GetInstance().Regiseter(this);
            return base.Start();
        }

        public RpcResponse<bool> BarcodeScanned(BarcodeModel model)
        {
            var barcodeReader = MachineServer.GetInstance().GetMachine<SampleBarcodeReader>(model.DeviceId);
            if (barcodeReader != null)
            {
                // This reader event is stamped with local receive time.
                barcodeReader.OnBarcodeUpdate(new BarcodeReceivedEventArgs
                {
                    TimeStamp = DateTime.Now,
                    Barcode = model.Barcode,
                    OriginalData = Encoding.ASCII.GetBytes(model.Barcode).ToList(),
                    DeviceId = model.DeviceId
                });

            }
            // Raised whether or not a reader matched, carrying the client's timestamp and user.
            BarCodeReceived?.Invoke(this, new BarcodeReceivedEventArgs
            {
                Barcode = model.Barcode,
                DeviceId = model.DeviceId,
                TimeStamp = model.DateTime,
                User = model.User
            });
            // Inserting at the front and then dropping the last item keeps only the ten newest: an
            // eleventh insert removes the oldest.
            barcodeModels.Insert(0, model);
            if (barcodeModels.Count > 10)
            {
                barcodeModels.Remove(barcodeModels.Last());
            }
            return true;
        }
        public RpcResponse<List<BarcodeModel>> BarcodeScannedQuery(int count, int skip, string filter)
        {
            // Pages newest first; for example, skip 2 and count 3 return the third to fifth
            // newest.
            return barcodeModels.Skip(skip).Take(count).ToList();
        }
    }
}
