/*
 * Device settings that are serialized to XML and, through Json.NET, to JSON, with the attributes
 * deciding what is stored. Index is left out of both formats. Simulated, IsEnable, PollRate,
 * ComInfo and MemonryDefaultValue are left out of JSON when they equal their default: false, true,
 * 500, null and null. Because the initializers set IsEnable to true and PollRate to 500, a JSON
 * document without those keys reads back with the same values. ComInfo is written and read through
 * JsonCommConfigConverter. CommWay is the one property with logic of its own: its setter copies
 * the value into ComInfo.CommType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;
using SCADA.CommConfig;
using SCADA_DAQ.Plugin.Machine.CommConfig;

namespace SCADA_DAQ.Plugin.Machine.Config
{
    /// <summary>
    /// 所有设备都基础的配置属性类
    /// </summary>
    public class BaseDeviceConfig
    {
        //自动生成,唯一性标识
        public string UID { get; set; }

        //在设备容器的顺序
        [XmlIgnore]
        [JsonIgnore]
        public int Index { get; set; }

        //设备ID,相当于在组态工具中设备的名称,这两个词同义
        public string DeviceID { get; set; }

        /// <summary>
        /// 设备类型,如IO设备、VIRTUAL_DEVICE虚拟设备
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 协议名称,例如ModbusRTU,ModbusTCP,大小写敏感
        /// </summary>
        public string Protocol { get; set; }
        
        /// <summary>
        /// 描述信息
        /// </summary>
        public string Desc { get; set; }
        
        /// <summary>
        /// 模拟设备,如果为true,则会运行模拟设备驱动
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Simulated { get; set; }

        /// <summary>
        /// 最近的修改时间
        /// </summary>
        public DateTime LastEditTime { get; set; }

        #region 通讯相关
        /// <summary>
        /// 通讯方式,如TCP,COM,CAN
        /// </summary>
        private string _commWay;
        /// <summary>
        /// 通讯方式,如TCP,COM,CAN等
        /// </summary>
        public string CommWay
        {
            get
            {
                return _commWay;
            }
            set
            {
                _commWay = value;
                // The setter keeps ComInfo.CommType equal to CommWay, but only when ComInfo
                // already exists. If CommWay is assigned while ComInfo is null and ComInfo is
                // assigned afterwards, ComInfo keeps whatever CommType it brought until CommWay is
                // set again.
                if (ComInfo != null)
                {
                    ComInfo.CommType = value;
                }
            }
        }

        /// <summary>
        /// 通讯配置信息
        /// </summary>
        [JsonConverter(typeof(JsonCommConfigConverter))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public BaseCommConfig ComInfo { get; set; }

        #endregion

        /// <summary>
        /// 同步读取Id,很少用
        /// </summary>
        public string DeviceAddress { get; set; } = 1.ToString();
        /// <summary>
        /// 是否启用
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsEnable { get; set; } = true;
        /// <summary>
        /// 通讯间隔
        /// </summary>
        [DefaultValue(500)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int PollRate { get; set; } = 500;

        /// <summary>
        /// 变量分组ID
        /// </summary>
        public int AnnotationGroup { get; set; }

        /// <summary>
        /// 变量分组名称
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 用于保存驱动参数数据等
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, string> MemonryDefaultValue { get; set; }
    }
}
