using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Enums;
using SCADA_DAQ.Plugin.Core.Rabc.Org;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Core.Rabc.Role
{
    /// <summary>
    /// 角色 (one row of Sys_User_RoleInfo). Two roles are equal when their RoleID is, so lists of
    /// roles read at different times can be compared.
    /// </summary>
    [Table("Sys_User_RoleInfo")]
    public class RoleInfoModel : ObservableObject
    {
        public long ID { get; set; }

        private string _RoleID;
        [Column("RoleID_Str")]
        public string RoleID
        {
            get { return _RoleID; }
            set
            {
                if (value != _RoleID)
                {
                    _RoleID = value;
                    OnPropertyChanged(nameof(RoleID));
                }
            }
        }

        private string _RoleName;
        /// <summary>
        /// 角色名称
        /// </summary>
        [Required]
        [AutoViewProperty("角色名称", LanguageSourceKey = "SysCfg_RoleName", Icon = "FormTextbox")]
        [Column("RoleName_Str")]
        public string RoleName
        {
            get { return _RoleName; }
            set
            {
                if (value != _RoleName)
                {
                    _RoleName = value;
                    OnPropertyChanged(nameof(RoleName));
                }
            }
        }

        private int _OrgId;
        /// <summary>
        /// 组织
        /// </summary>
        [AutoViewProperty("组织", LanguageSourceKey = "SysCfg_Org", Icon = "Material.FileTreeOutline", OptionItemsSource = nameof(OrgSrc), DisplayMemberPath = nameof(OrgModel.OrgName), SelectedValuePath = nameof(OrgModel.OrgCode))]
        [Column("OrgID_Int")]
        public int OrgId
        {
            get { return _OrgId; }
            set
            {
                if (value != _OrgId)
                {
                    _OrgId = value;
                    OnPropertyChanged(nameof(OrgId));
                }
            }
        }

        private string _RoleRemark;
        /// <summary>
        /// 角色备注
        /// </summary>
        [AutoViewProperty("角色备注", LanguageSourceKey = "SysCfg_RoleRemark", Icon = "MapMarkerRadiusOutline")]
        [Column("Remark_Str")]
        public string RoleRemark
        {
            get { return _RoleRemark; }
            set
            {
                if (value != _RoleRemark)
                {
                    _RoleRemark = value;
                    OnPropertyChanged(nameof(RoleRemark));
                }
            }
        }

        private bool _IsEnable = true;
        [Column("IsEnable_Bit")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged(nameof(IsEnable));
                }
            }
        }

        public List<OrgModel> OrgSrc { get; set; }

        public override bool Equals(object obj)
        {
            return obj is RoleInfoModel role && role.RoleID == RoleID;
        }

        public override int GetHashCode()
        {
            return RoleID?.GetHashCode() ?? 0;
        }
    }

    public class RoleInfoQueryModel : BaseQuery
    {
        private string _RoleName;
        [AutoViewProperty("角色名称", Icon = "FormTextbox")]
        [Query("RoleName_Str", QueryOperator.Like)]
        public string RoleName
        {
            get { return _RoleName; }
            set
            {
                if (value != _RoleName)
                {
                    _RoleName = value;
                    OnPropertyChanged(nameof(RoleName));
                }
            }
        }

        private int? _OrgId;
        [AutoViewProperty("组织", Icon = "Material.FileTreeOutline", OptionItemsSource = nameof(OrgSrc), DisplayMemberPath = nameof(OrgModel.OrgName), SelectedValuePath = nameof(OrgModel.OrgCode))]
        [Query("OrgID_Int", QueryOperator.Equal)]
        public int? OrgId
        {
            get { return _OrgId; }
            set
            {
                if (value != _OrgId)
                {
                    _OrgId = value;
                    OnPropertyChanged(nameof(OrgId));
                }
            }
        }

        public List<OrgModel> OrgSrc { get; set; }
    }

    /// <summary>
    /// 角色菜单权限: read from V_Sys_F_RoleMenu, written to Sys_User_RoleMenu by ID.
    /// </summary>
    [Table("Sys_User_RoleMenu")]
    public class RoleMenuModel : ObservableObject
    {
        public long ID { get; set; }

        [AutoViewProperty("菜单", PropertyKind = AutoViewPropertyKind.Table)]
        [Column("MenuName_Str", IsComputed = true)]
        public string MenuName { get; set; }

        private long _AccessType;
        [AutoViewProperty("权限", Icon = "Material.ShieldAccountOutline")]
        [Column("AccessType_Int")]
        public long AccessType
        {
            get { return _AccessType; }
            set
            {
                if (value != _AccessType)
                {
                    _AccessType = value;
                    OnPropertyChanged(nameof(AccessType));
                }
            }
        }

        private string _StartParameter;
        [AutoViewProperty("启动参数", Icon = "Material.TextBoxOutline")]
        [Column("RoleParameter_Str")]
        public string StartParameter
        {
            get { return _StartParameter; }
            set
            {
                if (value != _StartParameter)
                {
                    _StartParameter = value;
                    OnPropertyChanged(nameof(StartParameter));
                }
            }
        }

        private bool _AutoStart;
        [AutoViewProperty("自动启动", Icon = "Material.PlayCircleOutline")]
        [Column("AutoStart_Bit")]
        public bool AutoStart
        {
            get { return _AutoStart; }
            set
            {
                if (value != _AutoStart)
                {
                    _AutoStart = value;
                    OnPropertyChanged(nameof(AutoStart));
                }
            }
        }

        private bool _CanClose = true;
        [AutoViewProperty("可关闭", Icon = "Material.CloseCircleOutline")]
        [Column("CanClose_Bit")]
        public bool CanClose
        {
            get { return _CanClose; }
            set
            {
                if (value != _CanClose)
                {
                    _CanClose = value;
                    OnPropertyChanged(nameof(CanClose));
                }
            }
        }
    }

    public class RoleMenuQueryModel : BaseQuery
    {
        [Query("RoleID_Str", QueryOperator.Equal)]
        public string RoleID { get; set; }
    }
}
