/*
 * Edits one column mapping of a sync task, in which a destination column is fed either by a source
 * column or by a constant value. SrcColumnInfo and SrcColumnName are kept in step: setting the
 * info copies its name, and setting the name looks up the info in SrcColumns. ConstValue counts
 * only while no source column is chosen. The explicit conversion and Create copy the column
 * details field by field between this view model and the stored DatabaseSyncMappingItem.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using System.Collections.Generic;

namespace SCADA_DAQ.Plugin.MachineUI.Config.DatabaseSync
{
    public class DatabaseSyncMappingItemViewModel : ObservableObject
    {
        public SCADA.CommonLib.Data.DIL.ColumnInfo DstColumnInfo { get; set; }
        private SCADA.CommonLib.Data.DIL.ColumnInfo _SrcColumnInfo;
        public SCADA.CommonLib.Data.DIL.ColumnInfo SrcColumnInfo
        {
            get { return _SrcColumnInfo; }
            // Writes the backing field, not SrcColumnName, so the two setters do not call each
            // other. SrcColumnName's change is raised here.
            set { if (value != _SrcColumnInfo) { _SrcColumnInfo = value; _SrcColumnName = _SrcColumnInfo?.ColumnName; OnPropertyChanged(nameof(SrcColumnInfo)); OnPropertyChanged(nameof(SrcColumnName)); } }
        }

        private string _ConstValue;
        public string ConstValue
        {
            // While a source column with a non-empty name is chosen, the getter returns "" and the
            // setter ignores writes. The stored constant is kept and shows again once the source
            // column is cleared.
            get
            {
                if (!string.IsNullOrEmpty(SrcColumnInfo?.ColumnName))
                {
                    return "";
                }
                return _ConstValue;
            }
            set
            {
                if (value != _ConstValue)
                {
                    if (string.IsNullOrEmpty(SrcColumnInfo?.ColumnName))
                    {
                        _ConstValue = value;
                        OnPropertyChanged(nameof(ConstValue));
                    }
                }
            }
        }

        private string _SrcColumnName;
        public string SrcColumnName
        {
            get
            {
                return _SrcColumnName;
            }
            set
            {

                // Null clears SrcColumnInfo. A name found in SrcColumns loads that ColumnInfo, and
                // its setter then writes back that info's ColumnName. A name that is not found, or
                // a null SrcColumns, changes only the name.
                if (value != _SrcColumnName)
                {
                    _SrcColumnName = value;
                    if (value == null)
                    {
                        SrcColumnInfo = null;
                    }
                    if (value != null && SrcColumns?.ContainsKey(value) == true)
                    {
                        SrcColumnInfo = SrcColumns[value];
                    }

                    OnPropertyChanged(nameof(SrcColumnName));
                }
            }
        }
        /// <summary>
        /// Create does not fill this lookup, so names cannot be resolved until it is assigned.
        /// </summary>
        public Dictionary<string, SCADA.CommonLib.Data.DIL.ColumnInfo> SrcColumns { get; set; }
        /// <summary>
        /// The source is read with ?., so a mapping with no source column becomes a ColumnInfo with
        /// all fields null, and the source's IsNullable is not copied. DstColumnInfo must be
        /// non-null. ConstValue goes through its getter, so it is empty whenever a source column is
        /// set.
        /// </summary>
        public static explicit operator DatabaseSyncMappingItem(DatabaseSyncMappingItemViewModel model)
        {
            return new DatabaseSyncMappingItem()
            {
                SrcColumnInfo = new SCADA.CommonLib.Data.DIL.ColumnInfo()
                {
                    ColumnDescription = model.SrcColumnInfo?.ColumnDescription
                ,
                    ColumnName = model.SrcColumnInfo?.ColumnName
                ,
                    DataType = model.SrcColumnInfo?.DataType
                ,

                    TableName = model.SrcColumnInfo?.TableName
                }
                ,
                DstColumnInfo = new SCADA.CommonLib.Data.DIL.ColumnInfo()
                {
                    ColumnDescription = model.DstColumnInfo.ColumnDescription,
                    ColumnName = model.DstColumnInfo.ColumnName,
                    DataType = model.DstColumnInfo.DataType,
                    IsNullable = model.DstColumnInfo.IsNullable,
                    TableName = model.DstColumnInfo.TableName
                }
                ,
                ConstValue = model.ConstValue

            };
        }
        /// <summary>
        /// Both columns of mappingItem must be non-null. Initializers run in order, so
        /// SrcColumnInfo is set first, and when its name is non-empty the ConstValue assignment is
        /// ignored and ConstValue stays null.
        /// </summary>
        public static DatabaseSyncMappingItemViewModel Create(DatabaseSyncMappingItem mappingItem)
        {
            return new DatabaseSyncMappingItemViewModel()
            {
                SrcColumnInfo = new SCADA.CommonLib.Data.DIL.ColumnInfo()
                {
                    ColumnDescription = mappingItem.SrcColumnInfo.ColumnDescription
                ,
                    ColumnName = mappingItem.SrcColumnInfo.ColumnName
                ,
                    DataType = mappingItem.SrcColumnInfo.DataType
                ,

                    IsNullable = mappingItem.SrcColumnInfo.IsNullable,
                    TableName = mappingItem.SrcColumnInfo.TableName
                }
                ,
                DstColumnInfo = new SCADA.CommonLib.Data.DIL.ColumnInfo()
                {
                    ColumnDescription = mappingItem.DstColumnInfo.ColumnDescription,
                    ColumnName = mappingItem.DstColumnInfo.ColumnName,
                    DataType = mappingItem.DstColumnInfo.DataType,
                    IsNullable = mappingItem.DstColumnInfo.IsNullable,
                    TableName = mappingItem.DstColumnInfo.TableName
                }
                ,
                ConstValue = mappingItem.ConstValue,
                IsNewItem = false,
                IsModified = false

            };
        }
    }
}
