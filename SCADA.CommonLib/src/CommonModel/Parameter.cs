/*
 * Maps a device parameter record, tying each property to a database column through Column
 * attributes.
 */
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Helper;

namespace SCADA.CommonLib.CommonModel
{
    /// <summary>
    /// 设备参数
    /// </summary>
    public class Parameter : ObservableObject
    {
        /// <summary>
        /// OrgId's setter stores a new value without raising a property-change notification.
        /// </summary>
        private int _OrgId;
        /// <summary>
        /// 组织Id
        /// </summary>
        [Column("OrgID_Int")]
        public int OrgId { get => this._OrgId; set { if (value != _OrgId) { this._OrgId = value; } } }

        /// <summary>
        /// 子工位
        /// </summary>
        [Column("SubINV_Str")]
        public string SubINV { get; set; }
        /// <summary>
        /// 参数id
        /// </summary>
        [Column("ParameterId_Str")]
        public string ParameterId { get; set; }
    }
}
