/*
 * Filter criteria for the task list: four string filters whose Query column names match the Column
 * names in SVRInspectionTask for task name, server name, server type and URL. There is no filter
 * for IsEnable, the parameters or the outcome fields. Each setter notifies only when the value
 * changes.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Enums;

namespace SCADA_DAQ.Plugin.Machine.ServerInspection
{
    public class SVRInspectionTaskQuery: BaseQuery
    {
        private string _TaskName;
        [AutoViewProperty("任务名称", Icon = "Material.CalendarCheckOutline")]
        [Query("TaskName_Str")]
        public string TaskName
        { get
            {
                return _TaskName;
            }
            set
            {
                // Assigning null over null, or a string with equal content, leaves the field
                // untouched and raises nothing, since != on strings compares content ordinally.
                if(value!=_TaskName)
                {
                    _TaskName = value;
                    this.OnPropertyChanged("TaskName");
                }    
            } 
        }

        private string _ServerName;
        [AutoViewProperty("服务器名称", Icon = "Material.Server")]
        [Query("ServerName_Str")]
        public string ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                if (value != _ServerName)
                {
                    _ServerName = value;
                    this.OnPropertyChanged("ServerName");
                }
            }
        }
        private string _ServerType;
        /// <summary>
        /// Uses the same Server icon as ServerName, whereas SVRInspectionTask gives ServerType the
        /// ServerPlus icon.
        /// </summary>
        [AutoViewProperty("服务器类型", Icon = "Material.Server")]
        [Query("ServerType_Str")]
        public string ServerType
        {
            get
            {
                return _ServerType;
            }
            set
            {
                if (value != _ServerType)
                {
                    _ServerType = value;
                    this.OnPropertyChanged("ServerType");
                }
            }
        }
        /// <summary>
        /// This filter, like the other three here, uses the single-argument Query form and names no
        /// QueryOperator.
        /// </summary>
        private string _ServerUrl;
        [AutoViewProperty("服务器地址", Icon = "Material.WebCheck")]
        [Query("ServerUrl_Str")]
        public string ServerUrl
        {
            get
            {
                return _ServerUrl;
            }
            set
            {
                if (value != _ServerUrl)
                {
                    _ServerUrl = value;
                    this.OnPropertyChanged("ServerUrl");
                }
            }
        }
    }
}
