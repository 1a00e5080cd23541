/*
 * Defines a trigger task that, when it runs, posts a request describing the trigger plus the
 * current values of mapped registers to RequestUrl. WebHookItem describes one mapped value by key,
 * description and linked register. WebHookTask turns each mapping entry into a WebHookValueItem
 * through GetLinkValue, wraps them in a WebHookModel and reports success from the response's
 * IsSucceed.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine.HDAConfig;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Machine.WebHookConfig
{
    public class WebHookItem
    {
        private string _key;
        public LinkReg LinkReg { get; set; }
        /// <summary>
        /// 自定义key
        /// </summary>
        public string Key
        {
            get
            {
                if (!string.IsNullOrEmpty(_key))
                {
                    return _key;
                }
                // Without an explicit key, the linked register's Variable serves as the key, or
                // null when there is no link.
                return LinkReg?.Variable;
            }
            set
            {
                _key = value;
            }
        }
        public string Desc { get; set; }

        /// <summary>
        /// Copies Key as currently resolved, so a key taken from the variable becomes explicit in
        /// the clone. It copies only Length, MachineId and Variable into a new LinkReg, so the
        /// clone does not share the original's link object.
        /// </summary>
        public WebHookItem Clone()
        {
            return new WebHookItem()
            {
                Key = this.Key,
                LinkReg = new LinkReg
                {
                    Length = this.LinkReg.Length,
                    MachineId = this.LinkReg.MachineId,
                    Variable = this.LinkReg.Variable,
                }
            };
        }
    }
    public class WebHookTask : TriggerTask
    {
        /// <summary>
        /// 请求地址
        /// </summary>
        public string RequestUrl { get; set; }
        /// <summary>
        /// 请求方法
        /// </summary>
        public string Method { get; set; }
        /// <summary>
        /// 映射
        /// </summary>
        public Dictionary<string, WebHookItem> Mapping { get; set; } = new Dictionary<string, WebHookItem>();

        protected override bool OnTriggerExcute()
        {
            WebHookModel request = new WebHookModel();
            request.TaskName = this.TaskName;
            // Only register-triggered runs describe the triggering device, register and value;
            // cycle runs send just the trigger mode's name.
            if (this.HDATriggerModel == HDAConfig.HDATriggerModel.RegTrigger)
            {
                request.TriggerMachine = this.TriggerReg?.Protocol.DeviceID;
                request.TriggerReg = this.TriggerReg?.RegName;
                if (TriggerReg.Comment.ViewType == RegViewType.String)
                {
                    request.TriggerValue = this.TriggerReg?.ScaleValue;
                }
                else
                {
                    request.TriggerValue = this.TriggerReg?.Reading;
                }
            }
            else
            {
                request.TriggerParameter = $"{HDATriggerModel}";
            }
            List<WebHookValueItem> valueItems = new List<WebHookValueItem>();
            // The dictionary's keys are not sent; each item uses its own Key, which may fall back
            // to the register variable.
            foreach (var key in this.Mapping.Values)
            {
                valueItems.Add(new WebHookValueItem() { Key = key.Key, Desc = key.Desc, Value = GetLinkValue(key.LinkReg) });
            }
            request.Items = valueItems;
            WebApiHelper webApiHelper = new WebApiHelper(this.RequestUrl);
            // Always sent as a POST with the model as the body; the result only decides the
            // success or failure count in the base class.
            var response = webApiHelper.POST<object>(request);
            if (response.IsSucceed)
            {
                return true;
            }
            return false;
        }
    }

    class WebHookModel
    {
        public string TaskName { get; set; }
        public string TriggerParameter { get; set; }
        public string TriggerMachine { get; set; }
        public string TriggerReg { get; set; }
        public object TriggerValue { get; set; }
        public List<WebHookValueItem> Items { get; set; }

    }
    class WebHookValueItem : WebHookItem
    {
        public object Value { get; set; }
    }
}
