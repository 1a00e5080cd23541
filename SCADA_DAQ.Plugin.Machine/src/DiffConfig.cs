/*
 * Holds the result of comparing two configuration sets: for device, barcode reader and annotation
 * entries, the items added, removed and changed, with a short text summary.
 */
using SCADA_DAQ.Plugin.Machine.BarcodeConfig;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// 设备配置差异
    /// </summary>
    public class DeviceCfgDiff
    {
        /// <summary>
        /// 设备配置差异
        /// </summary>
        public ConfigDiff<Config.DeviceConfig> DeviceDiff { get; set; }
        /// <summary>
        /// 扫码枪配置差异
        /// </summary>
        public ConfigDiff<BarcodeConfig.BarcodeReaderConfig> BarcodeReaderDiff { get; set; }

        public ConfigDiff<AnnotationGroup> AnnotationDiff { get; set; }

        public override string ToString()
        {
            // The summary lists only device and barcode reader counts; a null diff prints as empty
            // text.
            return $"设备,{DeviceDiff};" +
                $"扫码枪,{BarcodeReaderDiff};";
        }
    }

    public class ConfigDiff<T>
    {
        /// <summary>
        /// The three lists start empty, so Count works unless a caller assigns null.
        /// </summary>
        public List<T> NewItems { get; set; } = new List<T>();
        public List<T> DelItems { get; set; } = new List<T>();
        public List<T> ModifyItems { get; set; } = new List<T>();

        public override string ToString()
        {
            return $"新增:{NewItems.Count},删除:{DelItems.Count},修改:{ModifyItems.Count}";
        }
    }
}
