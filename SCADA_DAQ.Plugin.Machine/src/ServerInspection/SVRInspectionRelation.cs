using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.Machine.ServerInspection
{
    /// <summary>
    /// Links one inspection to one resource. ResType plus ResName identify the resource, and ID is
    /// a string key separate from the numeric InspectionID.
    /// </summary>
    [Table("SVR_Inspection_Relation")]
    public class SVRInspectionRelation
    {
        [Column("ID")]
        public string ID { get; set; }
        [Column("InspectionID")]
        public long InspectionID { get; set; }
        /// <summary>
        /// 关联资源类型
        /// <list type="bullet">
        /// <item>Node 节点 如Opcua 可知
        /// </item>
        /// </list>
        /// </summary>
        [Column("ResType_Str")]
        public string ResType { get; set; }
        /// <summary>
        /// 资源标识，如节点Path
        /// </summary>
        [Column("ResName_Str")]
        public string ResName { get; set; }
    }
}
