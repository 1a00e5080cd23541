/*
 * Holds a named group of register annotations tied to one target device, with creation and
 * last-edit times and XML attribute names for several fields. Two computed counts are excluded
 * from JSON output. TagCount is never larger than TotalCount.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// 标签注释组
    /// </summary>
    public class AnnotationGroup
    {
        /// <summary>
        /// 首次创建时间
        /// </summary>
        [XmlAttribute("CreateTime")]
        public DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 寄存器注释组
        /// </summary>
        public List<RegAnnotationEx> RegAnnotations { get; set; } = new List<RegAnnotationEx>();

        /// <summary>
        /// Property initializers already set CreateTime to now and RegAnnotations to an empty list,
        /// so a new group never has a null list.
        /// </summary>
        public AnnotationGroup()
        {
        }
        /// <summary>
        /// 注释组编号
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 注释组名
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 注释组描述
        /// </summary>
        [XmlAttribute("GroupDesc")]
        [DisplayName("描述")]
        public string Desc { get; set; }

        /// <summary>
        /// 目标设备ID
        /// </summary>
        [Required]
        [XmlAttribute("TargetDeviceID")]
        public string TargetDeviceID { get; set; }
        /// <summary>
        /// 最近一次编辑时间
        /// </summary>
        public DateTime LastEditTime { get; set; }

        [JsonIgnore]
        public int TotalCount => RegAnnotations.Count();
        /// <summary>
        /// An annotation counts as a tag only when its Variable differs from its RegName. For
        /// example, three annotations with one renamed give TotalCount 3 and TagCount 1.
        /// </summary>
        [JsonIgnore]
        public int TagCount => RegAnnotations.Where(t => t.RegName != t.Variable).Count();
    }
}
