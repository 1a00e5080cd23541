/*
 * Data models for user administration. UserInfoDto maps one row of Sys_User_UserInfo and also
 * carries the option lists that its organisation and role pickers bind to. UserInfoQuery holds
 * user-name and user-ID filters that raise change notifications. UserRoleModelInfo maps a row of
 * Sys_User_UserRole by adding a user ID to the role fields it inherits. The AutoViewProperty
 * attributes give each editor field its label, icon and option source.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Enums;
using SCADA_DAQ.Plugin.Core.Rabc.Role;
using System;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Core.Rabc.User
{
    [Table("Sys_User_UserInfo")]
    public class UserInfoDto : ObservableObject
    {
        public long ID { get; set; }

        /// <summary>
        /// 组织标识
        /// </summary>
        [Column("OrgID_Int")]
        [AutoViewProperty("组织", Icon = "Material.FileTreeOutline", OptionItemsSource = "OrgSrc", LanguageSourceKey = "SysCfg_Org", DisplayMemberPath = "Value", SelectedValuePath = "Key", StringType = StringType.IsLimited)]
        public int OrgId { get; set; }



        /// <summary>
        /// Key-to-name options for OrgId: the organisation picker shows each Value and writes the
        /// chosen Key into OrgId, so OrgId should hold a key that this dictionary supplies.
        /// </summary>
        public Dictionary<int, string> OrgSrc { get; set; }


        [Column("UserName_Str")]
        [AutoViewProperty("用户", Icon = "Material.AccountCircleOutline", LanguageSourceKey = "SysCfg_User")]
        [StringType(StringType.None)]
        public string UserName { get; set; }
        [Column("UserID_Str")]
        public string UserID { get; set; }
        /// <summary>
        /// 角色
        /// </summary>
        [AutoViewProperty("角色", Icon = "Material.AccountGroupOutline", LanguageSourceKey = "SysCfg_Role", StringType = StringType.IsLimited, OptionItemsSource = "RoleSource", DisplayMemberPath = "RoleName", SelectedValuePath = "RoleID")]
        public List<string> RoleList { get; set; }

        /// <summary>
        /// Options for RoleList: each entry is shown by its RoleName, and RoleList collects the
        /// RoleID values of the chosen entries, so one user can carry several roles.
        /// </summary>
        public List<RoleInfoModel> RoleSource { get; set; }


        /// <summary>
        /// Maps to the LoginCount_Int column even though the property is named LastLoginCount.
        /// </summary>
        [AutoViewProperty("最近登录次数", PropertyKind = AutoViewPropertyKind.Table, Icon = "Material.LoginVariant")]
        [Column("LoginCount_Int")]
        public int LastLoginCount { get; set; }

        [AutoViewProperty("最后登录时间", PropertyKind = AutoViewPropertyKind.Table, Icon = "Material.History")]
        [Column("LastLoginDateTime_Dt")]
        public DateTime LastLoginTime { get; set; }

        [AutoViewProperty("启用", Icon = "Material.CheckboxMarkedOutline")]
        [Column("IsEnable_Bit")]
        public bool IsEnable { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [AutoViewProperty("备注", Icon = "Material.CommentOutline")]
        [Column("Remark_Str")]
        public string Remark { get; set; }

    }
    public class UserInfoQuery : BaseQuery
    {
        public UserInfoQuery() { }
        public UserInfoQuery(BaseTable table) : base(table) { }

        string _UserName;
        [AutoViewProperty("用户名", Icon = "Material.AccountCircleOutline")]
        public string UserName
        {
            get { return _UserName; }
            set
            {
                // Assigns the value and raises PropertyChanged only when the text differs, so
                // setting the same value twice sends a single notification; UserId below follows
                // the same rule.
                if (value != _UserName)
                {
                    _UserName = value;
                    this.OnPropertyChanged();
                }
            }
        }
        string _UserId;
        [AutoViewProperty("用户ID", Icon = "Material.CardAccountDetailsOutline")]
        public string UserId
        {
            get { return _UserId; }
            set
            {
                if (value != _UserId)
                {
                    _UserId = value;
                    this.OnPropertyChanged();
                }
            }
        }
    }

    /// <summary>
    /// Each instance pairs the role fields inherited from RoleInfoModel with one user's UserId, and
    /// UserId notifies bound views only when it actually changes.
    /// </summary>
    [Table("Sys_User_UserRole")]
    public class UserRoleModelInfo : RoleInfoModel
    {
        public long ID { get; set; }
        /// <summary>
        /// 用户标识
        /// </summary>
        string _UserId;
        [AutoViewProperty("用户ID")]
        [Column("UserID_Str")]
        public string UserId
        {
            get { return _UserId; }
            set
            {
                if (value != _UserId)
                {
                    _UserId = value;
                    OnPropertyChanged();
                }
            }
        }

    }
}
