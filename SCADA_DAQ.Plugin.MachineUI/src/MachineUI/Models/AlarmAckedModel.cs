/*
 * Carries one alarm record for an acknowledge/close form. Column attributes map each property to a
 * stored field, and AutoViewProperty attributes give its label, icon, format and whether it is
 * read-only. IsClosed drives CanEdit, which is bound to the enabled state of the recovery time
 * field. The remark is declared editable and is validated to be 1 to 100 characters.
 */
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.MachineUI.Models
{
    public class AlarmAckedModel : ObservableObject
    {
        private string _AlarmCode;


        [AutoViewProperty(("报警码"), Icon = "CodeTags", IsReadOnly = true)]
        [Column("AlarmCode_Str")]
        public string AlarmCode
        {
            get { return _AlarmCode; }
            set
            {
                if (value != _AlarmCode)
                {
                    _AlarmCode = value;
                    OnPropertyChanged("AlarmCode");
                }
            }
        }

        private string _Desc;
        [AutoViewProperty("报警描述", Icon = "CommentOutline", IsReadOnly = true)]
        [Column("AlarmDesc_Str")]
        public string Desc
        {
            get { return _Desc; }
            set
            {
                if (value != _Desc)
                {
                    _Desc = value;
                    OnPropertyChanged("Desc");
                }
            }
        }

        private DateTime _TriggerdTime;
        [AutoViewProperty("触发时间", Icon = "CalendarClock", StringFormat = "yyyy-MM-dd HH:mm:ss", IsReadOnly = true)]
        [Column("TriggedTime_Dt")]
        public DateTime TriggerdTime
        {
            get { return _TriggerdTime; }
            set
            {
                if (value != _TriggerdTime)
                {
                    _TriggerdTime = value;
                    OnPropertyChanged("TriggerdTime");
                }
            }
        }

        /// <summary>
        /// The value starts at the moment the model is created, so a new record proposes the
        /// current time as its recovery time unless it is assigned.
        /// </summary>
        private DateTime _RecoverTime = DateTime.Now;
        [AutoViewProperty("恢复时间", Icon = "CalendarCheck", StringFormat = "yyyy-MM-dd HH:mm:ss",
            IsEnableBinding = nameof(CanEdit)
            )]
        [Column("RecoverTime_Dt")]
        public DateTime RecoverTime
        {
            get { return _RecoverTime; }
            set
            {
                if (value != _RecoverTime)
                {
                    _RecoverTime = value;
                    OnPropertyChanged("RecoverTime");
                }
            }
        }

        /// <summary>
        /// ID can only be set inside this assembly, and it raises no change notification.
        /// </summary>
        public int ID { get; internal set; }

        private bool _IsClosed;
        [Column("IsClosed_Bit")]
        public bool IsClosed
        {
            get { return _IsClosed; }
            set
            {
                if (value != _IsClosed)
                {
                    _IsClosed = value;
                    // CanEdit is computed from IsClosed and has no backing field, so its change is
                    // raised here to refresh anything bound to it, such as RecoverTime's enabled
                    // state.
                    OnPropertyChanged(nameof(CanEdit));
                    OnPropertyChanged("IsClosed");
                }
            }
        }
        public bool CanEdit
        {
            get { return !IsClosed; }
            // Assignments are ignored, and the value always derives from IsClosed.
            set { }
        }

        private string _Remark;

        /// <summary>
        /// Required rejects a null or empty remark and StringLength caps it at 100 characters, so a
        /// record needs a non-empty remark to pass validation.
        /// </summary>
        [AutoViewProperty(("备注"), Icon = "BookmarkMultipleOutline", IsReadOnly = false)]
        [Column("Remark_Str")]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(100, MinimumLength = 1)]
        public string Remark
        {
            get { return _Remark; }
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }
    }
}
