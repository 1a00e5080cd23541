using System.Collections.Generic;
using SCADA_DAQ.Plugin.Machine.TriggerTask;

namespace SCADA_DAQ.Plugin.Machine.WebHook
{
    /// <summary>
    /// WebHook 任务配置
    /// </summary>
    public class WebHookTaskConfig : TriggerTaskConfig
    {
        /// <summary>
        /// 请求地址
        /// </summary>
        public string RequestUrl { get; set; }
        /// <summary>
        /// 请求方法
        /// </summary>
        public string Method { get; set; } = "POST";
        /// <summary>
        /// 映射
        /// </summary>
        public Dictionary<string, WebHookItem> Mapping { get; set; } = new Dictionary<string, WebHookItem>();
    }

    public class WebHookItem
    {
        private string _key;
        public LinkReg LinkReg { get; set; } = new LinkReg();
        /// <summary>
        /// 自定义key,为空时使用连接的变量名
        /// </summary>
        public string Key
        {
            get
            {
                if (!string.IsNullOrEmpty(_key))
                {
                    return _key;
                }
                return LinkReg?.Variable;
            }
            set
            {
                _key = value;
            }
        }
        public string Desc { get; set; }
        /// <summary>
        /// 寄存器所在设备,为空时使用任务的设备
        /// </summary>
        public string MachineId { get; set; }
        /// <summary>
        /// 没有连接寄存器时的常量值
        /// </summary>
        public string ConstValue { get; set; }
    }

    /// <summary>
    /// WebHook 推送内容
    /// </summary>
    public class WebHookModel
    {
        public string TaskName { get; set; }
        public string TriggerParameter { get; set; }
        public string TriggerMachine { get; set; }
        public string TriggerReg { get; set; }
        public object TriggerValue { get; set; }
        public List<WebHookValueItem> Items { get; set; }
    }

    public class WebHookValueItem : WebHookItem
    {
        public object Value { get; set; }
    }
}
