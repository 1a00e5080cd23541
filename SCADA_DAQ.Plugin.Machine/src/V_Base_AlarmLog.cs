/*
 * Holds one alarm log row as plain auto-properties: the alarm's code, type, description and help
 * text, its device and tag, when it was triggered and recovered, how long it lasted, and whether
 * it is closed.
 */
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.Machine
{
    public class V_Base_AlarmLog : ObservableObject
    {
        public System.Int64 ID { get; set; }

        public System.Int32 OrgID_Int { get; set; }

        public System.String AlarmCode_Str { get; set; }

        public System.String AlarmType_Str { get; set; }

        public System.String AlarmDesc_Str { get; set; }

        public System.String Help_Str { get; set; }

        public System.String Helper_Str { get; set; }

        public System.String Remark_Str { get; set; }

        /// <summary>
        /// Unlike the other _Dt members, this one is typed as a string rather than DateTime.
        /// </summary>
        public System.String TriggedTime_Dt { get; set; }

        public System.DateTime RecoverTime_Dt { get; set; }

        public System.String CreateUser_Str { get; set; }

        public System.DateTime CreateTime_Dt { get; set; }

        public System.DateTime ModifyTime_Dt { get; set; }

        public System.String ModifyUser_Str { get; set; }

        public System.String Device_Str { get; set; }

        public System.String TagName_Str { get; set; }

        public System.String AlarmId_Str { get; set; }

        /// <summary>
        /// The duration is carried twice, as this integer and as Duration_Str text; nothing here
        /// keeps the two in step.
        /// </summary>
        public System.Int64 Duration_Int { get; set; }

        public System.Boolean IsClosed_Bit { get; set; }

        public System.String Duration_Str { get; set; }
    }
}
