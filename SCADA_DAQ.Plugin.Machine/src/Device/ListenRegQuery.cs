/*
 * Holds the filter fields for searching listened registers: group, variable name, register name, a
 * view type and a register kind. AutoViewProperty attaches the label and icon shown for each
 * field. Every setter compares with its backing field and raises OnPropertyChanged only on a
 * change.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.Drive;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    /// <summary>
    /// 监听寄存器查询条件
    /// </summary>
    public class ListenRegQuery : CommonQuery
    {
        /// <summary>
        /// The empty constructor adds nothing beyond the field defaults. All three text filters
        /// start as null.
        /// </summary>
        public ListenRegQuery()
        {

        }

        [AutoViewProperty("分组", Icon = "Material.Group")]
        public string GroupName
        {
            get => _GroupName;
            set
            {
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged(nameof(GroupName));
                }
            }
        }
        private string _GroupName;

        /// <summary>
        /// The variable name and register name filters reuse the group icon.
        /// </summary>
        [AutoViewProperty("变量名", Icon = "Material.Group")]
        public string Variable
        {
            get => _Variable;
            set
            {
                if (value != _Variable)
                {
                    _Variable = value;
                    OnPropertyChanged(nameof(Variable));
                }
            }
        }
        private string _Variable;

        [AutoViewProperty("寄存器名称", Icon = "Material.Group")]
        public string RegName
        {
            get => _RegName;
            set
            {
                if (value != _RegName)
                {
                    _RegName = value;
                    OnPropertyChanged(nameof(RegName));
                }
            }
        }
        private string _RegName;

        /// <summary>
        /// ViewType and RegKind are non-nullable enums, unlike the text filters. They can never be
        /// unset, and a new query already carries each enum's default value.
        /// </summary>
        [AutoViewProperty("视图", Icon = "Material.CallMerge")]
        public RegViewType ViewType
        {
            get => _ViewType;
            set
            {
                if (value != _ViewType)
                {
                    _ViewType = value;
                    OnPropertyChanged(nameof(ViewType));
                }
            }
        }
        private RegViewType _ViewType;

        [AutoViewProperty("类型", Icon = "Material.CallMerge")]
        public RegKind RegKind
        {
            get => _RegKind;
            set
            {
                if (value != _RegKind)
                {
                    _RegKind = value;
                    OnPropertyChanged(nameof(RegKind));
                }
            }
        }
        private RegKind _RegKind;
    }
}
