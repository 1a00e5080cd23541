/*
 * Criteria for listing database sync tasks, built on BaseQuery. Six string properties carry
 * display labels: group, task name, source database, source table, target database and target
 * table. Each setter raises OnPropertyChanged only when the value actually changes. AllTasks holds
 * DatabaseSyncTask instances alongside the criteria. The class stores values only; no member here
 * filters AllTasks against them.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.Machine.DatabaseSync
{
    public class DatabaseSyncTaskQuery : BaseQuery
    {
        [AutoViewProperty("分组")]
        public string GroupName
        {
            get { return _GroupName; }
            set
            {
                // The comparison is ordinal and case-sensitive, so the same text assigned again
                // raises nothing. The other five setters follow this pattern.
                if (value != _GroupName)
                {
                    _GroupName = value;
                    OnPropertyChanged("GroupName");
                }
            }
        }
        private string _GroupName;


        [AutoViewProperty("任务名称")]
        public string TaskName
        {
            get { return _TaskName; }
            set
            {
                if (value != _TaskName)
                {
                    _TaskName = value;
                    OnPropertyChanged("TaskName");
                }
            }
        }
        private string _TaskName;

        [AutoViewProperty("源数据库")]
        public string Srcdb
        {
            get { return _Srcdb; }
            set
            {
                if (value != _Srcdb)
                {
                    _Srcdb = value;
                    OnPropertyChanged("Srcdb");
                }
            }
        }
        private string _Srcdb;

        [AutoViewProperty("源表")]
        public string SrcTable
        {
            get { return _SrcTable; }
            set
            {
                if (value != _SrcTable)
                {
                    _SrcTable = value;
                    OnPropertyChanged("SrcTable");
                }
            }
        }
        private string _SrcTable;

        [AutoViewProperty("目标库")]
        public string Dstdb
        {
            get { return _Dstdb; }
            set
            {
                if (value != _Dstdb)
                {
                    _Dstdb = value;
                    OnPropertyChanged("Dstdb");
                }
            }
        }
        private string _Dstdb;

        [AutoViewProperty("目标表")]
        public string DstTable
        {
            get { return _DstTable; }
            set
            {
                if (value != _DstTable)
                {
                    _DstTable = value;
                    OnPropertyChanged("DstTable");
                }
            }
        }
        private string _DstTable;

        /// <summary>
        /// A plain auto-property: replacing the list raises no change notification, unlike the six
        /// criteria above.
        /// </summary>
        public List<DatabaseSyncTask> AllTasks { get; set; }
    }
}
