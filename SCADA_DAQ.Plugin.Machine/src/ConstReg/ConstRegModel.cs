/*
 * Query criteria for constant-register records, built on CommonQuery. Each of the four string
 * properties carries two attributes: a display label with an icon, and a query key with an
 * operator. The operator is Like for device ID, variable name and description, and Equal for data
 * type. ConstRegModel declares no members. In every property, the setter raises OnPropertyChanged
 * only when the new value differs from the stored one.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;

namespace SCADA_DAQ.Plugin.Machine.ConstReg
{
    class ConstRegModel
    {
    }

    public class ConstRegQueryModel : CommonQuery
    {
        [AutoViewProperty("设备ID", Icon = "TabletCellphone")]
        [Query("DeviceId_Str", QueryOperator.Like)]
        public string DeviceId
        {
            get { return _DeviceId; }
            set
            {
                // String inequality here is ordinal and case-sensitive. Assigning "abc" over "ABC"
                // raises a notification, while assigning the same string again does not.
                if (value != _DeviceId)
                {
                    _DeviceId = value;
                    OnPropertyChanged("DeviceId");
                }
            }
        }
        private string _DeviceId;

        [AutoViewProperty("变量名称", Icon = "Material.TagMultipleOutline")]
        [Query("Variable_Str", QueryOperator.Like)]
        public string Variable
        {
            get { return _Variable; }
            set
            {
                if (value != _Variable)
                {
                    _Variable = value;
                    OnPropertyChanged("Variable");
                }
            }
        }
        private string _Variable;

        /// <summary>
        /// Unlike the other three criteria, which use Like, DataType is paired with
        /// QueryOperator.Equal.
        /// </summary>
        [AutoViewProperty("数据类型", Icon = "Material.CableData")]
        [Query("DataType_Str", QueryOperator.Equal)]
        public string DataType
        {
            get { return _DataType; }
            set
            {
                if (value != _DataType)
                {
                    _DataType = value;
                    OnPropertyChanged("DataType");
                }
            }
        }
        private string _DataType;

        [AutoViewProperty("描述", Icon = "CommentOutline")]
        [Query("Annotation_Str", QueryOperator.Like)]
        public string Annotation
        {
            get { return _Annotation; }
            set
            {
                if (value != _Annotation)
                {
                    _Annotation = value;
                    OnPropertyChanged("Annotation");
                }
            }
        }
        private string _Annotation;



    }
}
