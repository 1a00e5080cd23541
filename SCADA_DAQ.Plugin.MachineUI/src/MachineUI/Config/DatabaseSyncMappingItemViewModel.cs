/*
 * Represents one row of a column mapping: a destination column and the source column that feeds
 * it. The source side can be set either as a ColumnInfo or by name. A name is looked up in
 * SrcColumns, a dictionary handed in by the owning task view model, and the two properties are
 * kept in step. An explicit conversion and Create copy a row to and from the persisted
 * DatabaseSyncMappingItem.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.DatabaseSyncConfig;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    public class DatabaseSyncMappingItemViewModel:ObservableObject
    {
        /// <summary>
        /// 源字段的列信息
        /// </summary>
        public ColumnInfo SrcColumnInfo
        {
            get { return _SrcColumnInfo; }
            set
            {
                if (value != _SrcColumnInfo)
                {
                    _SrcColumnInfo = value;
                    // Writes the backing field instead of SrcColumnName, so the two setters do not
                    // call each other back. A null info clears the name.
                    _SrcColumnName = _SrcColumnInfo?.ColumnName;
                    OnPropertyChanged(nameof(SrcColumnInfo));
                    OnPropertyChanged(nameof(SrcColumnName));
                }
            }
        }
        private ColumnInfo _SrcColumnInfo;

        /// <summary>
        /// 目标字段的列信息
        /// </summary>
        public ColumnInfo DstColumnInfo { get; set; }


        /// <summary>
        /// 源列的列名
        /// </summary>
        public string SrcColumnName
        {
            get { return _SrcColumnName; }
            set
            {
                if (value != _SrcColumnName)
                {
                    _SrcColumnName = value;
                    // A null name clears the column info as well.
                    if (value == null)
                    {
                        SrcColumnInfo = null;
                    }

                    // A name found in SrcColumns replaces the info with that dictionary entry. A
                    // name that is not found changes only the name and keeps the previous
                    // SrcColumnInfo.
                    if (value != null && (SrcColumns?.ContainsKey(value) ?? false))
                    {
                        SrcColumnInfo = SrcColumns[value];
                    }
                   
                    OnPropertyChanged(nameof(SrcColumnName));
                }
            }
        }
        private string _SrcColumnName;


        /// <summary>
        /// Keyed by column name. The task view model assigns it when it loads the source table's
        /// columns.
        /// </summary>
        public Dictionary<string,ColumnInfo> SrcColumns { get; set; }


        #region Ctor

        public DatabaseSyncMappingItemViewModel()
        {
            
        }

        #endregion

        #region 运算符

        public static explicit operator DatabaseSyncMappingItem(DatabaseSyncMappingItemViewModel model)
        {
            // Builds fresh ColumnInfo copies instead of sharing this row's objects. A null
            // SrcColumnInfo gives a source copy with all fields null, but DstColumnInfo must be
            // set or the copy throws.
            return new DatabaseSyncMappingItem()
            {
                SrcColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = model.SrcColumnInfo?.ColumnDescription,
                    ColumnName = model.SrcColumnInfo?.ColumnName,
                    DataType = model.SrcColumnInfo?.DataType,
                    TableName = model.SrcColumnInfo?.TableName,
                },
                DstColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = model.DstColumnInfo.ColumnDescription,
                    ColumnName = model.DstColumnInfo.ColumnName,
                    DataType = model.DstColumnInfo.DataType,
                    IsNullable = model.DstColumnInfo.IsNullable,
                    TableName = model.DstColumnInfo.TableName,
                }
            };
        }

        public static DatabaseSyncMappingItemViewModel Create(DatabaseSyncMappingItem mappingItem)
        {
            // Both columns of mappingItem must be non-null. The new row is flagged as neither new
            // nor modified. Its SrcColumns stays unset until the task view model supplies it.
            return new DatabaseSyncMappingItemViewModel()
            {
                SrcColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = mappingItem.SrcColumnInfo.ColumnDescription,
                    ColumnName = mappingItem.SrcColumnInfo.ColumnName,
                    DataType = mappingItem.SrcColumnInfo.DataType,
                    IsNullable = mappingItem.SrcColumnInfo.IsNullable,
                    TableName = mappingItem.SrcColumnInfo.TableName,
                },
                DstColumnInfo = new ColumnInfo()
                {
                    ColumnDescription = mappingItem.DstColumnInfo.ColumnDescription,
                    ColumnName = mappingItem.DstColumnInfo.ColumnName,
                    DataType = mappingItem.DstColumnInfo.DataType,
                    IsNullable = mappingItem.DstColumnInfo.IsNullable,
                    TableName = mappingItem.DstColumnInfo.TableName,
                },
                IsNewItem = false,
                IsModified = false,
            };
        }

        #endregion
    }
}
