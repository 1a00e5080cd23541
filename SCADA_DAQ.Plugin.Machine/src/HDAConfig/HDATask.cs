/*
 * Writes one row of linked register values into a database table each time the trigger fires.
 * Mapping keys are destination column names, and each entry with a non-empty link supplies its
 * current linked value. The database handle is created on the first run and reused. An empty
 * mapping or a failed insert is logged and returns false.
 */
using Newtonsoft.Json;
using SCADA.CommonLib.Data.DIL;
using System.Collections.Generic;
using System.Linq;

namespace SCADA_DAQ.Plugin.Machine.HDAConfig
{
    public class HDATask : TriggerTask
    {
        public  string DataBaseResourceId { get; set; }
        [JsonIgnore]
        public SCADA.CommonLib.DataBaseConfig DataBaseConfig { get; set; }
        public string TableName { get; set; }
        public Dictionary<string, HDAMappingItem> Mapping { get; set; } = new Dictionary<string, HDAMappingItem>();
        SCADA.CommonLib.Data.DIL.BaseDB db;
        protected override bool OnTriggerExcute()
        {
            if (db == null)
            {
                db = DataBaseConfig.GetDB();
            }
            // Entries whose LinkReg converts to an empty string are skipped; if none remain,
            // nothing is inserted.
            UpdateItem[] updateItems = Mapping.Where(t => !string.IsNullOrEmpty(t.Value.LinkReg.ToString())).Select(t => new UpdateItem(t.Key, GetLinkValue(t.Value.LinkReg))).ToArray();
            if (updateItems.Count() <= 0)
            {
                Log.Warn($"存储任务:{TaskName} 没有执行,TableName:{TableName},没有关联任何寄存器");
                return false;
            }

            var result= db.Insert(TableName, updateItems);
            if (!result.IsSucceed)
            {
                Log.Warn($"存储任务:{TaskName} 执行失败,TableName:{TableName},错误消息:{result.ErrorMessage}");
                return false;
            }
            else
            {
                // In cycle mode the success log shows the cycle time; otherwise it shows the
                // trigger register's reading.
                if (HDATriggerModel == HDATriggerModel.Cycle)
                {
                    Log.Info($"存储任务:{TaskName} 执行成功,TableName:{TableName},触发间隔:{CycleTime}");
                }
                else
                {
                    Log.Info($"存储任务:{TaskName} 执行成功,TableName:{TableName},触发值:{TriggerReg.Reading}");
                }
                return true;
            }
        }
    }
}
