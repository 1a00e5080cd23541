/*
 * Holds the text filters a user fills in to search forwarding tasks: group, task name, source and
 * destination channel parameters, and remark. AutoViewProperty gives each field its on-screen
 * label and, for most of them, an icon. Each setter raises OnPropertyChanged only when the new
 * text differs from the stored text.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// 数据转发查询类
    /// </summary>
    public class DataTransmitQuery : BaseQuery
    {
        /// <summary>
        /// 分组名称
        /// </summary>
        [AutoViewProperty("分组", Icon = "Material.Group")]
        public string GroupName
        {
            get => _GroupName;
            set
            {
                // String != compares by value, so setting the same text twice raises nothing. Null
                // and an empty string count as different, so clearing a field from null to ""
                // still notifies.
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged(nameof(GroupName));
                }
            }
        }
        /// <summary>
        /// Stays null until the user enters a group, like every other filter field here.
        /// </summary>
        private string _GroupName;

        /// <summary>
        /// 任务名称
        /// </summary>
        [AutoViewProperty("任务名称", Icon = "Material.FormatListCheckbox")]
        public string TaskName
        {
            get => _TaskName;
            set
            {
                if (value != _TaskName)
                {
                    _TaskName = value;
                    OnPropertyChanged(nameof(TaskName));
                }
            }
        }
        private string _TaskName;

        /// <summary>
        /// 源通道参数
        /// </summary>
        [AutoViewProperty("源通道参数", Icon = "Material.SwapHorizontal")]
        public string SrcPara
        {
            get => _SrcPara;
            set
            {
                if (value != _SrcPara)
                {
                    _SrcPara = value;
                    OnPropertyChanged(nameof(SrcPara));
                }
            }
        }
        private string _SrcPara;

        /// <summary>
        /// 目标通道参数
        /// </summary>
        [AutoViewProperty("目标通道参数", Icon = "Material.BullseyeArrow")]
        public string DstPara
        {
            get => _DstPara;
            set
            {
                if (value != _DstPara)
                {
                    _DstPara = value;
                    OnPropertyChanged(nameof(DstPara));
                }
            }
        }
        private string _DstPara;

        /// <summary>
        /// 备注
        /// </summary>
        [AutoViewProperty("备注")]
        public string Remark
        {
            // Remark is the only filter in this class shown without an icon.
            get => _Remark; set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged(nameof(Remark));
                }
            }
        }
        private string _Remark;
    }
}
