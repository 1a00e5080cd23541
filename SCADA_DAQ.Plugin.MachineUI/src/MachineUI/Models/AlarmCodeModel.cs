/*
 * Describes one alarm-code record for data binding and storage. The class maps to the
 * Base_AlarmCode table, and each property maps to a column with a _Str suffix. Only AlarmCode
 * carries validation rules. Every setter follows the same pattern: it compares the new string with
 * the stored one and raises a change notification only when they differ.
 */
using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.Models
{
    [TableAttribute("Base_AlarmCode")]
    public class AlarmCodeModel : ObservableObject
    {
        /// <summary>
        /// The code is required and must be 1 to 50 characters long, by the DataAnnotations
        /// attributes on the property.
        /// </summary>
        string _AlarmCode;
        /// <summary>
        /// 报警码
        /// </summary>
        [AutoViewPropertyAttribute("报警码", Icon = "AlarmPanelOutline")]
        [Column("AlarmCode_Str")]
        [StringLength(50, MinimumLength = 1)]
        [Required]
        public string AlarmCode
        {
            get
            {
                return _AlarmCode;
            }
            set
            {
                // String != compares text, not references, so assigning equal text or null over
                // null raises no notification.
                if (value != _AlarmCode)
                {
                    _AlarmCode = value;
                    // The literal must match the property name exactly, or listeners keyed on
                    // "AlarmCode" miss the change.
                    OnPropertyChanged("AlarmCode");
                }
            }
        }

        /// <summary>
        /// AlarmType, AlarmDesc and Help have no Required or length rules, so they may stay null or
        /// empty.
        /// </summary>
        string _AlarmType;
        /// <summary>
        /// 报警类型
        /// </summary>
        [AutoViewPropertyAttribute("报警类型", Icon = "AlarmLightOutline")]
        [Column("AlarmType_Str")]
        public string AlarmType
        {
            get
            {
                return _AlarmType;
            }
            set
            {
                if (value != _AlarmType)
                {
                    _AlarmType = value;
                    OnPropertyChanged("AlarmType");
                }
            }
        }

        string _AlarmDesc;
        /// <summary>
        /// 报警描述
        /// </summary>
        [AutoViewPropertyAttribute("报警描述", Icon = "CommentOutline")]
        [Column("AlarmDesc_Str")]
        public string AlarmDesc
        {
            get
            {
                return _AlarmDesc;
            }
            set
            {
                if (value != _AlarmDesc)
                {
                    _AlarmDesc = value;
                    OnPropertyChanged("AlarmDesc");
                }
            }
        }

        /// <summary>
        /// Only the text is stored here; nothing in this class opens or checks the help file it
        /// names.
        /// </summary>
        string _Help;
        /// <summary>
        /// 帮助文件
        /// </summary>
        [AutoViewPropertyAttribute("帮助文件", Icon = "HelpCircleOutline")]
        [Column("Help_Str")]
        public string Help
        {
            get
            {
                return _Help;
            }
            set
            {
                if (value != _Help)
                {
                    _Help = value;
                    OnPropertyChanged("Help");
                }
            }
        }
    }
}
