using Opc.Ua;
using SCADA.Drive;
using System;

namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    /// <summary>
    /// One node of the OPC UA address space, located by NodePath and linked to its parent through
    /// ParentPath. DataType defaults to Double, so a node that never sets it is typed as Double.
    /// </summary>
    public  class OpcuaNode
    {
        /// <summary>
        /// 节点路径
        /// </summary>
        public string NodePath { get; set; }
     
        /// <summary>
        /// 父节点路径
        /// </summary>
        public string ParentPath { get; set; }
        
        /// <summary>
        /// 节点Id
        /// </summary>
        public int NodeId { get; set; }
        /// <summary>
        /// 节点名称
        /// </summary>
        public string NodeName { get; set; }
     
        /// <summary>
        /// 是否为叶子节点
        /// </summary>
        public bool IsTerminal { get; set; }
     
        /// <summary>
        /// 节点类型
        /// <list type="bullet">
        ///     <item>0.变量节点</item>
        ///     <item>1.程序节点</item>
        ///     <item>2.函数节点</item>
        /// </list>
        /// </summary>
        public NodeType NodeType { get; set; }
        public string Desc { get; set; }
        /// <summary>
        /// 数据类型
        /// </summary>
        public NodeId DataType { get; set; } = DataTypeIds.Double;
        /// <summary>
        /// 注册表信息
        /// </summary>
        public RegInfo RegInfo { get; set; }
    }
}
