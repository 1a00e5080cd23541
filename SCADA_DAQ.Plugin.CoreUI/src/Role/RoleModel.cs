/*
 * Editable view of a role that maps RoleName, RoleID and RoleRemark to the RoleName_Str,
 * RoleID_Str and Remark_Str columns through Column attributes. RoleName is Required, and the two
 * AutoViewProperty attributes give each form field its label, language key and icon. Setters
 * notify only on a real change.
 */
using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.CoreUI.Role
{
    class RoleModel : ObservableObject
    {
        private string _RoleName;
        private string _RoleID;
        private string _RoleRemark;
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
                    // nameof keeps the notified name in step with the property if it is renamed.
                    OnPropertyChanged(nameof(RoleName));
                }
            }
        }

        /// <summary>
        /// RoleID has a column mapping but no AutoViewProperty, unlike the other two properties.
        /// </summary>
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
    }
}
