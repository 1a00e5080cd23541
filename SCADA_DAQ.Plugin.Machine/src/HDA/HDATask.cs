using System;
using System.Collections.Generic;
using System.Linq;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.TriggerTask;

namespace SCADA_DAQ.Plugin.Machine.HDA
{
    /// <summary>
    /// 数据转存任务:每次触发把映射的寄存器值插入目标表一行
    /// </summary>
    public class HDATask : BaseTriggerTask
    {
        public HDATaskConfig Config { get; }
        public DataBaseConfig DataBaseConfig { get; set; }
        BaseDB db;

        public HDATask(MachineServer machineServer, HDATaskConfig config) : base(machineServer, config)
        {
            Config = config;
        }

        protected override bool OnTriggerExcute()
        {
            if (Monitor.TotalExcuteCount == 0)
            {
                Monitor.FirstExcuteDate = DateTime.Now;
            }
            Monitor.TotalExcuteCount++;
            Monitor.LastExcuteDate = DateTime.Now;
            if (db == null)
            {
                db = DataBaseConfig.GetDB();
            }
            List<UpdateItem> updateItems = new List<UpdateItem>();
            foreach (var item in Config.Mapping)
            {
                if (!string.IsNullOrEmpty(item.Value.LinkReg?.Variable))
                {
                    updateItems.Add(new UpdateItem(item.Key, GetLinkValue(item.Value.LinkReg)));
                }
                else if (!string.IsNullOrEmpty(item.Value.ConstValue))
                {
                    updateItems.Add(new UpdateItem(item.Key, item.Value.ConstValue));
                }
            }
            if (updateItems.Count <= 0)
            {
                Log.Warn($"存储任务:{Config.TaskName} 没有执行,TableName:{Config.TableName},没有关联任何寄存器");
                Monitor.ExcuteFailCount++;
                Monitor.ExcuteMessage = "没有关联任何寄存器";
                return false;
            }

            var result = db.Insert(Config.TableName, updateItems.ToArray());
            if (!result.IsSucceed)
            {
                Log.Warn($"存储任务:{Config.TaskName} 执行失败,TableName:{Config.TableName},错误消息:{result.ErrorMessage}");
                Monitor.ExcuteFailCount++;
                Monitor.ExcuteMessage = $"{result.ErrorMessage}";
                return false;
            }
            Log.Info($"存储任务:{Config.TaskName} 执行成功,TableName:{Config.TableName},触发:{Config.TriggerConfig}");
            Monitor.ExcuteSucceedCount++;
            return true;
        }
    }
}
