/*
 * Carries the result of a license check: the license key, its expiry date and the license mode. It
 * is a plain settable property bag with no validation.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.License;
using System;

namespace SCADA_DAQ.Plugin.CoreUI
{
    public class LicenseCheckCompletedEventArgs
    {
        /// <summary>
        /// 获取许可密钥
        /// </summary>
        public string LicenseKey { get; set; }
        /// <summary>
        /// 许可证到期日期
        /// </summary>
        public DateTime ExpireDate { get; set; }
        /// <summary>
        /// 许可模式
        /// </summary>
        public LicenseType LicenseType { get; set; }
    }
}
