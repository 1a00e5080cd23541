using System;
using System.Collections.Generic;
using System.Linq;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine.TriggerTask;

namespace SCADA_DAQ.Plugin.Machine.WebHook
{
    /// <summary>
    /// WebHook 任务:触发时把触发信息和映射的寄存器值 POST 到 RequestUrl
    /// </summary>
    public class WebHookTask : BaseTriggerTask
    {
        public WebHookTaskConfig Config { get; }

        public WebHookTask(MachineServer machineServer, WebHookTaskConfig config) : base(machineServer, config)
        {
            Config = config;
        }

        /// <summary>
        /// Builds the payload from the trigger and mapped values and returns true only when the
        /// POST succeeds.
        /// </summary>
        protected override bool OnTriggerExcute()
        {
            if (Monitor.TotalExcuteCount == 0)
            {
                Monitor.FirstExcuteDate = DateTime.Now;
            }
            Monitor.TotalExcuteCount++;
            Monitor.LastExcuteDate = DateTime.Now;
            WebHookModel request = new WebHookModel();
            request.TaskName = Config.TaskName;
            if (Config.TriggerConfig.TriggerModel == TriggerModel.Reg && TriggerReg != null)
            {
                request.TriggerMachine = TriggerReg.Protocol?.DeviceID;
                request.TriggerReg = TriggerReg.RegName;
                if (TriggerReg.Comment.ViewType == RegViewType.String)
                {
                    request.TriggerValue = TriggerReg.Reading;
                }
                else
                {
                    request.TriggerValue = TriggerReg.ScaleValue;
                }
            }
            request.TriggerParameter = $"{Config.TriggerConfig}";
            List<WebHookValueItem> valueItems = new List<WebHookValueItem>();
            // Each entry's Key comes from the item, not from the dictionary key.
            foreach (var item in Config.Mapping.Values)
            {
                object value = string.IsNullOrEmpty(item.LinkReg?.Variable) ? item.ConstValue : GetLinkValue(item.LinkReg);
                valueItems.Add(new WebHookValueItem() { Key = item.Key, Desc = item.Desc, Value = value });
            }
            request.Items = valueItems;
            WebApiHelper webApiHelper = new WebApiHelper(Config.RequestUrl);
            var response = webApiHelper.POST<object>(request);
            if (response.IsSucceed)
            {
                Monitor.ExcuteSucceedCount++;
                return true;
            }
            Monitor.ExcuteFailCount++;
            Monitor.ExcuteMessage = response.Error?.Message;
            Log.Warn($"WebHook任务:{Config.TaskName} 推送失败:{response.Error?.Message}");
            return false;
        }
    }
}
