/*
 * Represents one remote node as a bindable row. Properties with a Column attribute hold the node's
 * settings (name, host, ports, tag, web root, account), and next to them sit runtime values that
 * are filled from the node over RPC. Each field-backed setter writes its field and raises a change
 * notification only when the value differs. The three commands built in the constructor use Host
 * and the ports: one asks the node to update its software, one opens a Remote Desktop session and
 * one opens the node's web page. RPC calls go to an endpoint built from Host and the API Port, and
 * each instance method passes that endpoint to a static helper that names the remote method.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Threading.Tasks;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core.NodeManage;

namespace SCADA_DAQ.Plugin.CoreUI.NodeManage
{
    /// <summary>
    /// Maps to the App_LocalNodeManage table, with each Column attribute naming its column there.
    /// ID, ConnectStates and the runtime values AppName, AppVersion, StartTime, Remark and Message
    /// carry no Column attribute.
    /// </summary>
    [Table("App_LocalNodeManage")]
    public class NodeModel : ObservableObject
    {
        public NodeModel()
        {
            // The update button can run only while IsReadOnly is false. Its lambda awaits the
            // instance SoftwareUpdate, which puts the node's reply text into Message.
            this.UpdateCommand =new DelegateCommand(async ()=> await this.SoftwareUpdate(),()=>!IsReadOnly)
            { ButtonStyle = ControlStyle.Default };
            this.MstscCommand = new DelegateCommand(() => 
            {
                // Builds the Remote Desktop client call from Host. For Host "node1" and MstscPort
                // 3390 the arguments become "/v:node1:3390".
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "mstsc.exe",
                    Arguments = "/v:" + Host
                };
                // 3389 is both the client's usual port and this field's default, so it is left out
                // and the arguments stay "/v:node1".
                if (MstscPort != 3389)
                {
                    psi.Arguments += $":{MstscPort}";
                }
                System.Diagnostics.Process.Start(psi);
            }, () => !IsReadOnly)
            { ButtonKind = ButtonKind.PathIcon, ButtonStyle = ControlStyle.Default };
            this.WebpageComamnd = new DelegateCommand(() =>
            {
                // Passes the page address to Process.Start. The address uses the API Port (default
                // 7888), not MstscPort, with WWWRoot as the path and a trailing slash.
                Process.Start($"http://{this.Host}:{this.Port}/{this.WWWRoot}/");
            }, () => !IsReadOnly)
            { ButtonKind = ButtonKind.PathIcon, ButtonStyle = ControlStyle.Default };
        }

        /// <summary>
        /// 是否只读
        /// </summary>
        public bool IsReadOnly { get; set; }

        private long _ID;
        private bool _IsEnable;
        private string _NodeName;
        private string _ClientId;
        private string _Host;
        /// <summary>
        /// Default API port. It is used both for the RPC endpoint and for the web page address.
        /// </summary>
        private int _Port = 7888;
        /// <summary>
        /// Default Remote Desktop port, which MstscCommand leaves out of the client arguments.
        /// </summary>
        private int _MstscPort = 3389;
        private ConnectStates _ConnectStates;
        private string _ComputerTag;
        private string _WWWRoot;
        private string _ComputerUserName;
        private string _ComputerPassword;
        private string _AppName;
        private string _AppVersion;
        private DateTime? _StartTime;
        private string _Remark;
        /// <summary>
        /// Holds the reply text from the last tag or software update call, or null when no response
        /// came back.
        /// </summary>
        private string _Message;
        private DelegateCommand _UpdateCommand;
        private DelegateCommand _MstscCommand;
        private DelegateCommand _WebpageComamnd;

        public long ID
        {
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged(nameof(ID));
                }
            }
        }

        [AutoViewProperty("启用")]
        [Column("IsEnable_Bit")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged(nameof(IsEnable));
                }
            }
        }

        [AutoViewProperty("节点名称",Icon = "Material.FormTextbox")]
        [Column("NodeName_Str")]
        public string NodeName
        {
            get { return _NodeName; }
            set
            {
                if (value != _NodeName)
                {
                    _NodeName = value;
                    OnPropertyChanged(nameof(NodeName));
                }
            }
        }
        [Column("ClientId_Str")]
        public string ClientId
        {
            get { return _ClientId; }
            set
            {
                if (value != _ClientId)
                {
                    _ClientId = value;
                    OnPropertyChanged(nameof(ClientId));
                }
            }
        }

        [AutoViewProperty("节点地址",Icon = "Material.MapMarkerOutline")]
        [Column("Host_Str")]
        public string Host
        {
            get { return _Host; }
            set
            {
                if (value != _Host)
                {
                    _Host = value;
                    _url = null;
                    OnPropertyChanged(nameof(Host));
                }
            }
        }

        /// <summary>
        /// Range declares 1–65535 for validators that read it. The setter itself does not check the
        /// value before storing it and clearing the cached endpoint.
        /// </summary>
        [AutoViewProperty("Api端口", Icon = "Material.Ethernet")]
        [Range(1, 65535)]
        [Column("ApiPort_Int")]
        public int Port
        {
            get { return _Port; }
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    _url = null;
                    OnPropertyChanged(nameof(Port));
                }
            }
        }

        [AutoViewProperty("Mstsc端口", Icon = "Material.Ethernet")]
        [Range(1, 65535)]
        [Column("MstscPort_Int")]
        public int MstscPort
        {
            get { return _MstscPort; }
            set
            {
                if (value != _MstscPort)
                {
                    _MstscPort = value;
                    OnPropertyChanged(nameof(MstscPort));
                }
            }
        }

        /// <summary>
        /// Nothing in this class assigns this, so it changes only when set from outside.
        /// </summary>
        public ConnectStates ConnectStates
        {
            get { return _ConnectStates; }
            set
            {
                if (value != _ConnectStates)
                {
                    _ConnectStates = value;
                    OnPropertyChanged(nameof(ConnectStates));
                }
            }
        }

        /// <summary>
        /// Editable in the view, but RefreshClientNodeInfo overwrites it with the tag the node
        /// reports.
        /// </summary>
        [AutoViewProperty("电脑标签", IsReadOnly = false)]
        [Column("ComputerTag_Str")]
        public string ComputerTag
        {
            get { return _ComputerTag; }
            set
            {
                if (value != _ComputerTag)
                {
                    _ComputerTag = value;
                    OnPropertyChanged(nameof(ComputerTag));
                }
            }
        }

        [AutoViewProperty("主页位置")]
        [Column("WWWRoot_Str")]
        public string WWWRoot
        {
            get { return _WWWRoot; }
            set
            {
                if (value != _WWWRoot)
                {
                    _WWWRoot = value;
                    OnPropertyChanged(nameof(WWWRoot));
                }
            }
        }

        [AutoViewProperty("计算机账户")]
        [Column("ComputerUserName_Str")]
        public string ComputerUserName
        {
            get { return _ComputerUserName; }
            set
            {
                if (value != _ComputerUserName)
                {
                    _ComputerUserName = value;
                    OnPropertyChanged(nameof(ComputerUserName));
                }
            }
        }

        [AutoViewProperty("计算机密码")]
        [Column("ComputerPassword_Str")]
        public string ComputerPassword
        {
            get { return _ComputerPassword; }
            set
            {
                if (value != _ComputerPassword)
                {
                    _ComputerPassword = value;
                    OnPropertyChanged(nameof(ComputerPassword));
                }
            }
        }

        /// <summary>
        /// Filled from the node by RefreshClientNodeInfo and shown read-only.
        /// </summary>
        [AutoViewProperty("应用名称",IsReadOnly =true)]
        public string AppName
        {
            get { return _AppName; }
            set
            {
                if (value != _AppName)
                {
                    _AppName = value;
                    OnPropertyChanged(nameof(AppName));
                }
            }
        }

        [AutoViewProperty("软件版本", IsReadOnly = true)]
        public string AppVersion
        {
            get { return _AppVersion; }
            set
            {
                if (value != _AppVersion)
                {
                    _AppVersion = value;
                    OnPropertyChanged(nameof(AppVersion));
                }
            }
        }

        [AutoViewProperty("启动时间", IsReadOnly = true)]
        public DateTime? StartTime
        {
            get { return _StartTime; }
            set
            {
                if (value != _StartTime)
                {
                    _StartTime = value;
                    OnPropertyChanged(nameof(StartTime));
                }
            }
        }

        [AutoViewProperty("备注", IsReadOnly = true)]
        public string Remark
        {
            get { return _Remark; }
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged(nameof(Remark));
                }
            }
        }

        [AutoViewProperty("消息", IsReadOnly = true)]
        public string Message
        {
            get { return _Message; }
            set
            {
                if (value != _Message)
                {
                    _Message = value;
                    OnPropertyChanged(nameof(Message));
                }
            }
        }
        /// <summary>
        /// The constructor assigns all three commands. The setters let them be replaced and notify
        /// the view when they are.
        /// </summary>
        [AutoViewProperty("更新",IsReadOnly = true)]
        public DelegateCommand UpdateCommand
        { get => _UpdateCommand; set { if (value != _UpdateCommand) { _UpdateCommand = value; OnPropertyChanged(nameof(UpdateCommand)); } } }
        [AutoViewProperty("远程", IsReadOnly = true)]
        public DelegateCommand MstscCommand
        { get => _MstscCommand; set { if (value != _MstscCommand) { _MstscCommand = value; OnPropertyChanged(nameof(MstscCommand)); } } }
        [AutoViewProperty("浏览", IsReadOnly = true)]
        public DelegateCommand WebpageComamnd
        { get => _WebpageComamnd; set { if (value != _WebpageComamnd) { _WebpageComamnd = value; OnPropertyChanged(nameof(WebpageComamnd)); } } }
        /// <summary>
        /// Plain auto-property with no change notification and no Column attribute.
        /// </summary>
        public string ComputerId { get; set; }

        private string _url;
        /// <summary>
        /// Cached on first use. Changing Host or Port clears the cache, so the next call builds the
        /// endpoint from the new address.
        /// </summary>
        private string Url => _url ?? (_url = $"http://{Host}:{Port}/api/RpcInvoke");

        /// <summary>
        /// Fetches the node's info from the cached endpoint. Because the method is async void,
        /// callers cannot await it or see when it finishes.
        /// </summary>
        public async void RefreshClientNodeInfo()
        {
            var response = await GetClinetInfo(this.Url);
            // A null response or IsSucceed false leaves all four values unchanged. On success, the
            // node's UidVersion feeds AppVersion, and each assignment notifies only if the value
            // changed.
            if (response?.IsSucceed == true)
            {
                ComputerTag = response.Data.ComputerTag;
                AppVersion = response.Data.UidVersion;
                StartTime = response.Data.StartTime;
                AppName = response.Data.AppName;
            }
        }

        /// <summary>
        /// Sends the tag to the node and keeps the node's reply text. It returns true whatever the
        /// response and does not change the local ComputerTag, so callers read the outcome from
        /// Message.
        /// </summary>
        public async Task<bool> UpdateComputerTag(string computerTag)
        {
            var response = await ComputerInfoUpdate(this.Url, computerTag);
            Message = response?.Message;
            return true;
        }

        public async Task<bool> SoftwareUpdate()
        {
            // With one string argument, this call resolves to the static overload below, not to
            // the parameterless instance method it sits in.
            var response = await NodeModel.SoftwareUpdate(this.Url);
            Message = response?.Message;
            return true;
        }
        /// <summary>
        /// Each static helper calls WebApiHelper.RpcInvoke with the endpoint, an object array of
        /// arguments and the remote method name. The name string is passed as the node spells it.
        /// </summary>
        public static async Task<RpcResponse<NodeClientInfo>> GetClinetInfo(string url)
        {
            return await WebApiHelper.RpcInvoke<NodeClientInfo>(url, new object[] { }, "GetClinetInfo");
        }
        /// <summary>
        /// Sends the new tag as the only argument, and the result comes back typed as
        /// RpcResponse&lt;bool&gt;.
        /// </summary>
        public static async Task<RpcResponse<bool>> ComputerInfoUpdate(string url, string computerTag)
        {
            return await WebApiHelper.RpcInvoke<bool>(url, new object[] { computerTag }, "ComputerInfoUpdate");
        }
        /// <summary>
        /// Takes no arguments. The instance SoftwareUpdate keeps only the Message of the reply.
        /// </summary>
        public static async Task<RpcResponse<bool>> SoftwareUpdate(string url)
        {
            return await WebApiHelper.RpcInvoke<bool>(url, new object[] { }, "SoftwareUpdate");
        }

    }
}
