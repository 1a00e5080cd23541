/*
 * Query inputs for the alarm log. AlarmQueryModelDto carries a plain time window and device id
 * with no column mapping. AlarmQueryModel passes its BaseTable to the base query and tags each
 * property with the column name and operator used to filter that table.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data.DIL;

namespace SCADA_DAQ.Plugin.Machine
{
    public class AlarmQueryModelDto
    {
        public System.DateTime StartTime { get; set; }
        public System.DateTime EndTime { get; set; }
        public string DeviceId { get; set; }
    }
    public class AlarmQueryModel : BaseQuery
    {
        public AlarmQueryModel(BaseTable table) : base(table) { }

        /// <summary>
        /// 查询时间段
        /// </summary>
        [QueryAttribute("CreateTime_Dt", QueryOperator.Default)]
        public DateRange DateRange { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        [QueryAttribute("Device_Str", Operator = QueryOperator.Like)]
        public string DeviceId { get; set; }
    }
}
