/*
 * A barcode reader that passes each barcode to the base handling, then writes it into a listened
 * register on the machine named by LinkMachineId, using LinkVariable as the register name.
 */
using System.ComponentModel;
using SCADA.BarcodeReader;
using SCADA.Comm;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    /// <summary>
    /// 简单读码器
    /// </summary>
    [DisplayName("简单读码器")]
    public class SampleBarcodeReader : BaseBarcodeReaderMachine
    {
        private BaseMachine LinkMachine { get; set; }

        public SampleBarcodeReader(string id) : base(id)
        {

        }

        public SampleBarcodeReader(MachineServer server, string id) : base(server, id)
        {

        }

        public override void OnBarcodeUpdate(BarcodeReceivedEventArgs barcodeReceived)
        {
            base.OnBarcodeUpdate(barcodeReceived);
            // The linked machine is looked up only while none is cached and an id is configured. A
            // lookup that returns null is retried on the next barcode.
            if(LinkMachine == null && !string.IsNullOrEmpty(BarcodeReaderConfig.LinkMachineId))
            {
                LinkMachine = Parent.GetMachine(BarcodeReaderConfig.LinkMachineId);
            }
            if(LinkMachine != null)
            {
                // The write runs after base.OnBarcodeUpdate, so the base handling sees the barcode
                // before it reaches the linked register.
                LinkMachine.GetListenReg(BarcodeReaderConfig.LinkVariable).WriteReg(barcodeReceived.Barcode);
            }
        }
    }
}
