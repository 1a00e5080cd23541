/*
 * Action parameter for the PDA scan screen. It carries the URL index, defaulting to 8, that
 * selects the download page encoded in that screen's QR code.
 */
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.RemoteScanner
{
    public class RemoteScanReaderParameter : ObservableObject
    {
        private int _UrlIndex = 8;

        [AutoViewProperty("Url序号", Icon = "LinkVariant")]
        public int UrlIndex
        {
            get => _UrlIndex;
            set => Set(ref _UrlIndex, value, nameof(UrlIndex));
        }
    }
}
