using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Core.Rabc.Org
{
    /// <summary>
    /// 组织机构 (one row of Base_Org)
    /// </summary>
    [Table("Base_Org")]
    public class OrgModel : ObservableObject
    {
        public long ID { get; set; }

        private int _OrgCode;
        /// <summary>
        /// 组织代号
        /// </summary>
        [AutoViewProperty("组织代号", LanguageSourceKey = "SysCfg_OrgCode", Icon = "Material.Numeric")]
        [Column("INVOrgID_Int")]
        [Range(1, 10000)]
        public int OrgCode
        {
            get { return _OrgCode; }
            set
            {
                if (value != _OrgCode)
                {
                    _OrgCode = value;
                    OnPropertyChanged(nameof(OrgCode));
                }
            }
        }

        private string _OrgName;
        /// <summary>
        /// 组织名称
        /// </summary>
        [Required]
        [AutoViewProperty("组织名称", LanguageSourceKey = "SysCfg_OrgName", Icon = "Material.FileTreeOutline")]
        [Column("INVOrgName_Str")]
        public string OrgName
        {
            get { return _OrgName; }
            set
            {
                if (value != _OrgName)
                {
                    _OrgName = value;
                    OnPropertyChanged(nameof(OrgName));
                }
            }
        }
    }

    public class OrgQueryModel : BaseQuery
    {
        private string _OrgName;
        [AutoViewProperty("组织名称", Icon = "Material.FileTreeOutline")]
        [Query("INVOrgName_Str", QueryOperator.Like)]
        public string OrgName
        {
            get { return _OrgName; }
            set
            {
                if (value != _OrgName)
                {
                    _OrgName = value;
                    OnPropertyChanged(nameof(OrgName));
                }
            }
        }
    }
}
