using Opc.Ua;
using Opc.Ua.Server;
using SCADA.Drive;
using System.Collections.Generic;
using System.Linq;

namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    /// <summary>
    /// OPCUA 服务端:发布设备服务中所有设备的监听寄存器
    /// </summary>
    public class StandardUAServer : StandardServer
    {
        protected override MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            return new MasterNodeManager(server, configuration, null, new StandardUANodeManager(server, configuration));
        }
    }

    /// <summary>
    /// Builds the address space SCADA / device / register (NodeType Scada, Device, Measure) in the
    /// namespace Namespaces.ReferenceApplications. The node id is the node path, e.g.
    /// "ns=2;s=SCADA/Device1/D100"; each register is a variable holding its ScaleValue, written
    /// again whenever the register's reading changes.
    /// </summary>
    public class StandardUANodeManager : CustomNodeManager2
    {
        private readonly Dictionary<RegInfo, BaseDataVariableState> variables = new Dictionary<RegInfo, BaseDataVariableState>();

        public StandardUANodeManager(IServerInternal server, ApplicationConfiguration configuration) : base(server, configuration, Namespaces.ReferenceApplications)
        {
        }

        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            lock (Lock)
            {
                var states = new Dictionary<string, NodeState>();
                NodeState root = null;
                foreach (var node in GetNodes())
                {
                    states.TryGetValue(node.ParentPath ?? string.Empty, out var parent);
                    NodeState state;
                    if (node.IsTerminal)
                    {
                        var variable = new BaseDataVariableState(parent) { DataType = node.DataType, Value = node.RegInfo.ScaleValue };
                        variables[node.RegInfo] = variable;
                        node.RegInfo.RegReadValueChanged += RegInfo_RegReadValueChanged;
                        state = variable;
                    }
                    else
                    {
                        state = new FolderState(parent);
                    }
                    state.NodeId = new NodeId(node.NodePath, NamespaceIndex);
                    state.BrowseName = new QualifiedName(node.NodeName, NamespaceIndex);
                    state.DisplayName = new LocalizedText(node.NodeName);
                    state.Description = new LocalizedText(node.Desc ?? string.Empty);
                    if (parent == null)
                    {
                        root = state;
                    }
                    else
                    {
                        parent.AddChild((BaseInstanceState)state);
                    }
                    states[node.NodePath] = state;
                }
                AddPredefinedNode(SystemContext, root);
            }
        }

        /// <summary>
        /// The SCADA folder, each device of the machine server under it, and each device's listened registers.
        /// </summary>
        private List<OpcuaNode> GetNodes()
        {
            var nodes = new List<OpcuaNode> { new OpcuaNode { NodePath = "SCADA", NodeName = "SCADA", NodeType = NodeType.Scada } };
            foreach (var device in MachineServer.GetInstance().GetAllDevice())
            {
                string devicePath = $"SCADA/{device.DeviceID}";
                nodes.Add(new OpcuaNode { NodePath = devicePath, ParentPath = "SCADA", NodeName = device.DeviceID, NodeType = NodeType.Device, Desc = device.ProtocolDesc });
                foreach (var reg in device.ListenReg.Values.Distinct())
                {
                    nodes.Add(new OpcuaNode { NodePath = $"{devicePath}/{reg.RegName}", ParentPath = devicePath, NodeName = reg.RegName, IsTerminal = true, NodeType = NodeType.Measure, Desc = reg.Comment?.Annotation, RegInfo = reg });
                }
            }
            return nodes;
        }

        private void RegInfo_RegReadValueChanged(object sender, RegReadValueChangedEventArgs e)
        {
            var reg = (RegInfo)sender;
            lock (Lock)
            {
                if (variables.TryGetValue(reg, out var variable))
                {
                    variable.Value = reg.ScaleValue;
                    variable.ClearChangeMasks(SystemContext, false);
                }
            }
        }

        public override void DeleteAddressSpace()
        {
            lock (Lock)
            {
                foreach (var reg in variables.Keys)
                {
                    reg.RegReadValueChanged -= RegInfo_RegReadValueChanged;
                }
                variables.Clear();
            }
            base.DeleteAddressSpace();
        }
    }
}
