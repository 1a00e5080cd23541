/*
 * Holds the filter values for the node management screen. Each property pairs a Query attribute,
 * which names a column of the table passed to the base and the operator used for it, with an
 * AutoViewProperty attribute that gives the caption and icon for the query form. Every setter
 * raises OnPropertyChanged only when the new value differs from the stored one.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA_DAQ.Plugin.Core;
using System;
using System.Windows;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.WpfControl;
using SCADA_DAQ.Plugin.Core.NodeManage;
using SCADA.CommonCtrl.Wpf;
using System.ComponentModel.DataAnnotations;
using SCADA.CommonCtrl.WpfHelper;


namespace SCADA_DAQ.Plugin.CoreUI.NodeManage
{
    /// <summary>
    /// 节点管理
    /// </summary>
    public class NodeQueryModel : CommonQuery
    {
        /// <summary>
        /// The table created here becomes SourceTable, which the management screen also assigns to
        /// its grid.
        /// </summary>
        public NodeQueryModel() : base(Env.DAL.CreateTable("App_LocalNodeManage"))
        {
        }
        /// <summary>
        /// Like is used on the text fields, while Port and IsEnable use Equal.
        /// </summary>
        [AutoViewProperty("节点名称", Icon = "Material.FormTextbox")]
        [Query("NodeName_Str", QueryOperator.Like)]
        public string NodeName
        {
            get
            {
                return _NodeName;
            }

            set
            {
                // Comparing first keeps a binding that writes back the same text from raising a
                // change notification.
                if (value != _NodeName)
                {
                    _NodeName = value;
                    OnPropertyChanged("NodeName");
                }
            }
        }
        private string _NodeName = default(string);

        [AutoViewProperty("节点ID", Icon = "Material.Identifier")]
        [Query("NodeId_Str", QueryOperator.Like)]
        public string NodeId
        {
            get
            {
                return _NodeId;
            }

            set
            {
                if (value != _NodeId)
                {
                    _NodeId = value;
                    OnPropertyChanged("NodeId");
                }
            }
        }
        private string _NodeId = default(string);

        [AutoViewProperty("节点地址", Icon = "Material.MapMarkerOutline")]
        [Query("Host_Str", QueryOperator.Like)]
        public string Host
        {
            get
            {
                return _Host;
            }

            set
            {
                if (value != _Host)
                {
                    _Host = value;
                    OnPropertyChanged("Host");
                }
            }
        }
        private string _Host = default(string);

        /// <summary>
        /// Port is nullable so the field can stay empty, and Range limits a typed value to 1
        /// through 65535, the valid port numbers.
        /// </summary>
        [AutoViewProperty("端口", Icon = "Material.Ethernet")]
        [Range(1, 65535)]
        [Query("Port", QueryOperator.Equal)]
        public int? Port
        {
            get
            {
                return _Port;
            }

            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
        private int? _Port = default(int?);

        /// <summary>
        /// Nullable, so "not chosen" is a separate state from false.
        /// </summary>
        [AutoViewProperty("启用", Icon = "Fontisto.CheckboxActive")]
        [Query("IsEnable_Bit", QueryOperator.Equal)]
        public bool? IsEnable
        {
            get
            {
                return _IsEnable;
            }

            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        /// <summary>
        /// Starts as null, the same as default(bool?) used by the other fields, so no enabled state
        /// is set at the start.
        /// </summary>
        private bool? _IsEnable = null;
    }
}
