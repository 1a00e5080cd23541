/*
 * Represents one stretch of time a device spent in one run state, mapped to the
 * Base_DeviceStateResume table. Each property is tied to a column by ColumnAttribute. The class
 * also implements ICacheItem. Each setter calls OnPropertyChanged only when the value differs from
 * its backing field. The start time, the nullable end time, the duration held as both text and a
 * number, and the IsOpen flag together describe the stretch.
 */
using SCADA.CommonLib;
using System;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    /// <summary>
    /// 设备运行状态
    /// </summary>
    [TableAttribute("Base_DeviceStateResume")]
    public class DeviceRunStateModel : ObservableObject, ICacheItem
    {
        /// <summary>
        /// 节点Id
        /// </summary>
        [ColumnAttribute("NodeId_Str")]
        public string NodeId
        {
            get => _NodeId; set
            {
                if (value != _NodeId)
                {
                    _NodeId = value;
                    OnPropertyChanged(nameof(NodeId));
                }
            }
        }
        private string _NodeId;

        /// <summary>
        /// 状态Id
        /// </summary>
        [ColumnAttribute("StateId_Str")]
        public string StateId { get => _StateId; set { if (value != _StateId) { _StateId = value; OnPropertyChanged(nameof(StateId)); } } }
        private string _StateId;

        /// <summary>
        /// 设备Id
        /// </summary>
        [ColumnAttribute("DeviceId_Str")]
        public string DeviceId
        {
            get => _DeviceId; set
            {
                if (value != _DeviceId)
                {
                    _DeviceId = value;
                    OnPropertyChanged(nameof(DeviceId));
                }
            }
        }
        private string _DeviceId;

        /// <summary>
        /// 状态码
        /// </summary>
        [ColumnAttribute("StateCode_Int")]
        public int StateCode { get => _StateCode; set { if (value != _StateCode) { _StateCode = value; OnPropertyChanged(nameof(StateCode)); } } }
        /// <summary>
        /// StateCode starts at -1 rather than 0. A new record carries -1 until a code is assigned,
        /// and a first assignment of 0 still counts as a change and notifies.
        /// </summary>
        private int _StateCode = -1;

        /// <summary>
        /// 创建时间
        /// </summary>
        [ColumnAttribute("StartTime_Dt")]
        public DateTime CreateDate
        {
            // CreateDate is stored in the StartTime_Dt column, so the property name and the column
            // name differ.
            get => _CreateDate; set
            {
                if (value != _CreateDate)
                {
                    _CreateDate = value;
                    OnPropertyChanged(nameof(CreateDate));
                }
            }
        }
        private DateTime _CreateDate;

        /// <summary>
        /// 持续时间描述
        /// </summary>
        [ColumnAttribute("Duration_Str")]
        public string Duration_Str { get => _Duration_Str; set { if (value != _Duration_Str) { _Duration_Str = value; OnPropertyChanged(nameof(Duration_Str)); } } }
        /// <summary>
        /// The duration is kept twice, as Duration_Str and Duration_Int. Nothing in this class
        /// derives one from the other, so each must be set on its own.
        /// </summary>
        private string _Duration_Str;

        /// <summary>
        /// 持续时间
        /// </summary>
        [ColumnAttribute("Duration_Int")]
        public int Duration_Int { get => _Duration_Int; set { if (value != _Duration_Int) { _Duration_Int = value; OnPropertyChanged(nameof(Duration_Int)); } } }
        private int _Duration_Int;

        /// <summary>
        /// 结束时间
        /// </summary>
        [ColumnAttribute("EndTime_Dt")]
        public DateTime? EndTime
        {
            get => _EndTime; set
            {
                // On DateTime?, null and a value compare as different and two nulls as equal.
                // Clearing EndTime back to null therefore notifies once.
                if (value != _EndTime)
                {
                    _EndTime = value;
                    OnPropertyChanged(nameof(EndTime));
                }
            }
        }
        private DateTime? _EndTime;

        /// <summary>
        /// 是否进行中
        /// </summary>
        [ColumnAttribute("IsOpen_Bit")]
        public bool IsOpen { get => _IsOpen; set { if (value != _IsOpen) { _IsOpen = value; OnPropertyChanged(nameof(IsOpen)); } } }
        /// <summary>
        /// IsOpen starts false, so a new record counts as not open until it is set.
        /// </summary>
        private bool _IsOpen;

        /// <summary>
        /// 备注
        /// </summary>
        [ColumnAttribute("Remark_Str")]
        public string Remark { get => _Remark; set { if (value != _Remark) { _Remark = value; OnPropertyChanged(nameof(Remark)); } } }
        private string _Remark;
    }
}
