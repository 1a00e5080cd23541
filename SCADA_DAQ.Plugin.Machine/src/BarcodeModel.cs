/*
 * Carries one barcode reading: the device ID, the scanned text, its timestamp and the user, each
 * labeled for automatic property views.
 */
using System;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine
{
    public class BarcodeModel
    {
        [AutoViewProperty("设备ID")]
        public string DeviceId { get; set; }
        [AutoViewProperty("条码")]
        public string Barcode { get; set; }
        [AutoViewProperty("时间戳")]
        public DateTime DateTime { get; set; }

        [AutoViewProperty("用户")]
        public string User { get; set; }
    }
}
