/*
 * Holds one flat row of data-transmit settings, each property tagged with an AutoViewProperty
 * label, and turns it into a DataTransmitItemConfigViewModel, handing the list of available
 * communication ways to both the source and the destination side.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.MachineUI.DataTransmit;
using System.Collections.Generic;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    class DataTransmitImportModel
    {
        [AutoViewProperty("分组")]
        public string GroupName { get; set; }

        [AutoViewProperty("备注")]
        public string Desc { get; set; }

        [AutoViewProperty("启用")]
        public bool IsEnable { get; set; }

        [AutoViewProperty("任务名称")]
        public string TransmitTask { get; set; }

        [AutoViewProperty("源通信方式")]
        public string SrcChannel { get; set; }

        [AutoViewProperty("源通信参数")]
        public string SrcComInfoStr { get; set; }


        [AutoViewProperty("分发方式")]
        public string DstChannel { get; set; }

        [AutoViewProperty("分发参数")]
        public string DstComInfoStr { get; set; }


        [AutoViewProperty("输出报文")]
        public bool OutputMessage { get; set; }

        public DataTransmitItemConfigViewModel ToDataTransmitItemItem(List<ClassInfo> commWays)
        {
            // Each side gets its own copy of commWays through ToList, so changing one side's list
            // touches neither the other side's nor the caller's; a null commWays makes ToList
            // throw ArgumentNullException.
            return new DataTransmitItemConfigViewModel()
            {
                SrcCommWays = commWays.ToList(),
                DstCommWays = commWays.ToList(),
                GroupName = GroupName,
                IsEnable = IsEnable,
                DstChannel = DstChannel,
                SrcChannel = SrcChannel,
                TransmitTask = TransmitTask,
                OutputMessage = OutputMessage,
                DstComInfoStr = DstComInfoStr,
                SrcComInfoStr = SrcComInfoStr
            };
        }
    }

}
