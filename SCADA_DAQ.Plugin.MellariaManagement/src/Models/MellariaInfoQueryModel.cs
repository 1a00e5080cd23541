/*
 * Holds the three text filters for the MELLARIA query screen. AutoViewProperty shows each one as a
 * labelled input, and the Query attribute maps it to a *_Str column. Each setter stores the value
 * and raises OnPropertyChanged only when the new value differs, so assigning the same string again
 * sends no notification.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;

namespace SCADA_DAQ.Plugin.MellariaManagement.Models
{
    /// <summary>
    /// Search criteria for MELLARIA_Info; each filled property becomes a LIKE condition on its column.
    /// </summary>
    public class MellariaInfoQueryModel:BaseQuery
    {
        /// <summary>
        /// The query is bound to the MELLARIA_Info table, which CommonHelper also reads and writes.
        /// </summary>
        public MellariaInfoQueryModel() : base(Env.DAL.CreateTable("MELLARIA_Info"))
        {
        }

        private string _IP;
        /// <summary>
        /// The label and icon are used for the generated input, and the Query attribute targets
        /// column IP_Str, not IP.
        /// </summary>
        [AutoViewProperty("IP", Icon = "Material.CalendarCheckOutline")]
        [Query("IP_Str", QueryOperator.Like)]
        public string IP
        {
            get { return _IP; }
            set
            {
                // Strings compare by value here, so setting an equal string, or null over null,
                // raises no notification.
                if (value != _IP)
                {
                    _IP = value;
                    OnPropertyChanged(nameof(IP));
                }
            }
        }

        private string _MachineName;
        [AutoViewProperty("服务器名称", Icon = "Material.Server")]
        [Query("MachineName_Str", QueryOperator.Like)]
        public string MachineName
        {
            get { return _MachineName; }
            set
            {
                if (value != _MachineName)
                {
                    _MachineName = value;
                    OnPropertyChanged(nameof(MachineName));
                }
            }
        }

        private string _ProjectName;
        [AutoViewProperty("工程名称", Icon = "Material.WebCheck")]
        [Query("ProjectName_Str", QueryOperator.Like)]
        public string ProjectName
        {
            get { return _ProjectName; }
            set
            {
                if (value != _ProjectName)
                {
                    _ProjectName = value;
                    OnPropertyChanged(nameof(ProjectName));
                }
            }
        }
    }

}
