/*
 * Connects a SCADA virtual device to an OPC UA server and keeps its listened registers filled with
 * server values. The constructor takes the config from the comm object and, when there is one,
 * starts a background thread that retries the connection until it succeeds or the device is
 * disposed. On success that thread does one full read through OnScan and then subscribes to every
 * ListenReg key, so later values arrive through uaCallBack. OnBeforeScan registers the names to
 * watch and splits them into groups of 512 that OnScan reads in batches. Scans and subscription
 * callbacks both convert raw values with ValToRegInfo under a lock on the device, writes go
 * straight to the client, and the static helpers build a one-off client or browse and read nodes
 * on a given session.
 */
using Newtonsoft.Json;
using Opc.Ua;
using Opc.Ua.Client;
using SCADA.Attr;
using SCADA.Comm;
using SCADA.Drive;
using SCADA.OpcUa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Session = Opc.Ua.Client.Session;


namespace SCADA.OpcUa
{

    [SCADA.Attr.Company("OPC")]
    [System.ComponentModel.DisplayName("OpcUA设备")]
    [System.ComponentModel.Description("此协议支持OpcUA")]
    [DefaultCommWay(typeof(OpcUaComm), Port = 4840)]
    public class OpcUaDevice : VirtualDevice
    {
        /// <summary>
        /// Null when the comm is not an OpcUaComm; then no logging is set up and no connection is
        /// ever started.
        /// </summary>
        private OpcUaConfig OpcUaConfig;

        /// <summary>
        /// Holds the list last passed to OnBeforeScan.
        /// </summary>
        private List<string> address { get; set; } = new List<string>();

        #region 构造函数
        private OpcUaClient _opcUaClient;

        public OpcUaDevice(IComm comm, int address)
        {
            // A newly constructed device has no client yet, so this block runs on every
            // construction.
            if (_opcUaClient == null)
            {
                _opcUaClient = new OpcUaClient { ReconnectPeriod = 0 };
                _opcUaClient.OpcStatusChange += _opcUaClient_OpcStatusChange;
                // The "as" cast yields null for any other comm type, which leaves OpcUaConfig
                // null.
                this.OpcUaConfig = (comm as OpcUaComm)?.UaConfing;
                if (this.OpcUaConfig?.OutputLog == true)
                {
                    // LogPath is joined to the file name with no separator, so it needs its own
                    // trailing one: "logs/" gives "logs/opcua.log".
                    _opcUaClient.SetLogPathName(this.OpcUaConfig.LogPath + "opcua.log", true);
                    // The tracing event is static, so each device with logging on adds its own
                    // handler and receives every stack message; Dispose removes it.
                    Opc.Ua.Utils.Tracing.TraceEventHandler += Tracing_TraceEventHandler;
                }
                this.Comm = comm;
            }
            if (this.OpcUaConfig!=null)
            {
                BeginConnect();
            }
        }


        /// <summary>
        /// Formats the stack message with its arguments, keeping the raw format string if
        /// formatting throws. The switch compares the whole mask exactly, so a mask other than
        /// exactly Error or Information is logged as Debug.
        /// </summary>
        private void Tracing_TraceEventHandler(object sender, TraceEventArgs e)
        {
            string message = e.Format;
            try
            {
                message = string.Format(e.Format, e.Arguments);
            }
            catch (Exception)
            {
            }
            switch (e.TraceMask)
            {
                case Opc.Ua.Utils.TraceMasks.Error:
                    this.Log.Error(message);
                    break;
                case Opc.Ua.Utils.TraceMasks.Information:
                    this.Log.Info(message);
                    break;
                default:
                    this.Log.Debug(message);
                    break;
            }
        }



        /// <summary>
        /// The string address is not used; the device is built with address 0, and the comm is
        /// disposed once that constructor has returned, while OpcUaConfig still refers to its
        /// config object.
        /// </summary>
        public OpcUaDevice(SCADA.Comm.IComm comm, string address) : this(comm, 0)
        {
            comm?.Dispose();
        }
        #endregion


        /// <summary>
        /// Set by BeginConnect and cleared only on a successful connect; while true, OnScan returns
        /// false without reading.
        /// </summary>
        private bool IsTryConnecting { get; set; } = false;

        /// <summary>
        /// Starts unsignalled, so each WaitOne in the retry loop waits the full 10 seconds unless
        /// Dispose calls Set.
        /// </summary>
        private AutoResetEvent ConnectLock { get; set; } = new AutoResetEvent(false);

        /// <summary>
        /// The check-and-set under lock(this) lets only one caller (the constructor or OnScan's
        /// catch) start a connect thread; any other caller returns while one is running.
        /// </summary>
        private void BeginConnect()
        {
            lock (this)
            {

                if (IsTryConnecting == false)
                {
                    IsTryConnecting = true;

                }
                else
                { return; }

            }
            connectingThread = new Thread(() =>
             {
                 while (IsDisposed == false)
                 {

                     try
                     {
                         // The security flag and user identity are set again before every attempt;
                         // a certificate that fails to load throws into the catch below and is
                         // retried.
                         _opcUaClient.UseSecurity = this.OpcUaConfig.UseSecurity;
                         switch (this.OpcUaConfig.LoginMode)
                         {
                             case LoginMode.Anonymous:
                                 _opcUaClient.UserIdentity = new UserIdentity(new AnonymousIdentityToken());
                                 break;
                             case LoginMode.Certificate:
                                 var clientCertificate = new X509Certificate2(this.OpcUaConfig.CertPath, this.OpcUaConfig.CertKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                                 _opcUaClient.UserIdentity = new UserIdentity(clientCertificate);
                                 break;
                             case LoginMode.Username:
                                 _opcUaClient.UserIdentity = new UserIdentity(this.OpcUaConfig.UserName, this.OpcUaConfig.Password);
                                 break;
                         }



                         // A throw from ConnectServer is caught below and leads to another
                         // attempt.
                         _opcUaClient.ConnectServer(this.OpcUaConfig.UAUrl);
                         if (_opcUaClient.Connected == false)
                         {
                             this.Log?.Error(this.OpcUaConfig.UAUrl + " 连接失败");
                             // "continue" still runs the finally block, so failed attempts are 10
                             // seconds apart.
                             continue;
                         }
                         else
                         {
                             this.Log?.Info(this.OpcUaConfig.UAUrl + " 连接成功");
                             // Cleared before OnScan, because OnScan would otherwise return false
                             // without reading.
                             IsTryConnecting = false;
                             // Clearing first means that after a reconnect only the subscription
                             // added next remains.
                             _opcUaClient.RemoveAllSubscription();

                             this.OnScan();

                             // Covers only the keys ListenReg holds now; OnBeforeScan subscribes
                             // again if registers are added after the connection.
                             _opcUaClient.AddSubscription(this.DeviceID + "_sub", this.ListenReg.Keys.ToArray(),
                    uaCallBack);
                             break;
                         }

                     }
                     catch (Exception ex)
                     {

                         this.Log?.Error(this.DeviceID + " " + ex?.Message);
                         continue;
                     }
                     finally
                     {
                         // Also runs after "break", so a successful thread still waits up to 10
                         // seconds before it ends.
                         ConnectLock.WaitOne(10000);
                     }

                 }
             });
            connectingThread.Start();

        }
        /// <summary>
        /// Builds a new delegate on each get. A notification is matched to a register by monitored
        /// item DisplayName, so that name must equal the ListenReg key; unknown names and
        /// notifications that are not MonitoredItemNotification are ignored.
        /// </summary>
        private Action<string, MonitoredItem, MonitoredItemNotificationEventArgs> uaCallBack
        {
            get
            {
                return (string tag, MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs args) =>
                {
                    if (monitoredItem.DisplayName == null)
                    {
                        return;
                    }

                    string regname = monitoredItem.DisplayName;
                    RegInfo reg;
                    if (this.ListenReg.TryGetValue(regname, out reg))
                    {
                        var MI = args.NotificationValue as MonitoredItemNotification;
                        if (MI == null)
                        {
                            return;
                        }
                        // Uses the same lock as OnScan, so a callback and a scan never write a
                        // register at once.
                        lock (this)
                        {
                            ValToRegInfo(reg, MI.Value.Value);
                        }
                    }

                };
            }
        }
        #region override methods
        /// <summary>
        /// Reads each group of up to 512 names in one ReadNodes call and copies view type, value,
        /// state and, for string registers, the string into the ListenReg entries. A group whose
        /// read returns null is skipped. Any exception, such as a lost connection, starts a
        /// reconnect and returns false.
        /// </summary>
        protected override bool OnScan()
        {

            if (IsTryConnecting)
            {
                return false;
            }

            try
            {
                lock (this)
                {
                    foreach (var area in ListeRegAreaGroup)
                    {
                        var regNames = area.Value.Keys.ToList();
                        var registers = ReadNReg(regNames);
                        if (registers != null)
                        {
                            foreach (var reg in regNames)
                            {
                                if (this.ListenReg.ContainsKey(reg))
                                {
                                    this.ListenReg[reg].Comment.ViewType = registers[reg].Comment.ViewType;
                                    this.ListenReg[reg].Copy(registers[reg]);
                                    this.ListenReg[reg].State = registers[reg].State;
                                    if (this.ListenReg[reg].Comment?.ViewType == RegViewType.String)
                                    {
                                        this.ListenReg[reg].StringValue = registers[reg].StringValue;
                                    }
                                }

                            }
                        }
                    }
                }


                return true;
            }
            catch (Exception)
            {
                BeginConnect();
            }


            return false;
        }
        /// <summary>
        /// Names from RegAnnotations take precedence over regNames. Otherwise the outer pipes are
        /// trimmed and each part is trimmed too, so "|a| b |" gives ["a", "b"]; an empty string
        /// gives an empty list.
        /// </summary>
        public override void BeginListen(string regNames, int pollTime = 500)
        {
            if (this.RegAnnotations.Count > 0)
            {
                BeginListen(this.RegAnnotations.Select(t => t.Key).ToList(), pollTime);
            }
            else if (string.IsNullOrEmpty(regNames) == false)
            {
                BeginListen(regNames.Trim('|').Split('|').Select(t => t.Trim()).ToList(), pollTime);
            }
            else
            {
                BeginListen(new List<string>(), pollTime);
            }
        }
        /// <summary>
        /// Adds each name as a read-only register, then splits ListenReg into groups of 512 keyed
        /// "1", "2" and so on. For 1100 names, ceiling(1100 / 512) = 3 groups of 512, 512 and 76.
        /// The groups are taken from ListenReg, not from regNames, so any entries already present
        /// there count too.
        /// </summary>
        public override bool OnBeforeScan(List<string> regNames)
        {
            this.address = regNames;

            foreach (var item in regNames)
            {
                var reg = new RegInfo(this, item);
                reg.Comment.IsReadOnly = true;
                this.AddVarToListenReg(item, reg);
            }


            double areCount = Math.Ceiling(regNames.Count / 512d);
            for (int i = 0; i < areCount; i++)
            {
                // Dictionary.Add requires that these group keys are not yet in ListeRegAreaGroup.
                ListeRegAreaGroup.Add($"{i + 1}",
                    this.ListenReg.Skip(i * 512).Take(512).ToDictionary(t => t.Key, t => t.Value));
            }
            // The connect thread subscribes to the keys ListenReg holds when it connects. If it
            // connected before these registers were added, subscribe again to take them in.
            if (_opcUaClient.Connected)
            {
                _opcUaClient.AddSubscription(this.DeviceID + "_sub", this.ListenReg.Keys.ToArray(), uaCallBack);
            }
            return true;
        }
        #endregion

        private void _opcUaClient_OpcStatusChange(object sender, OpcUaStatusEventArgs e)
        {
            // The state becomes UnConnected on an error or on the exact text "Disconnected". Any other
            // status counts as Connected.
            if (e.Error == true || e.Text == "Disconnected")
            {
                this.ConnectState = ConnectStates.UnConnected;

                System.Diagnostics.Trace.WriteLine(e.Text);
            }
            else
            {
                this.ConnectState = ConnectStates.Connected;
            }
        }
        /// <summary>
        /// Picks the view type by exact runtime type, not assignability. Doubles and floats keep
        /// their bit pattern: 1.0 is stored as Int64 0x3FF0000000000000 and 1.0f as Int32
        /// 0x3F800000. Unsigned values are reinterpreted, so uint 4294967295 becomes Int32 -1.
        /// Arrays become JSON, as int[]{1,2} gives "[1,2]", and other types such as bool become
        /// text, as true gives "True". A null value changes only the update time and keeps the
        /// previous value and view type.
        /// </summary>
        private void ValToRegInfo(RegInfo reg, object val)
        {
            Type type = val?.GetType();

            if (type != null)
            {
                if (type.IsArray)
                {
                    reg.Comment.ViewType = RegViewType.String;
                    reg.StringValue = JsonConvert.SerializeObject(val);
                }
                else if (type == typeof(string))
                {
                    reg.Comment.ViewType = RegViewType.String;
                    reg.StringValue = val as string;
                }
                else if (type == typeof(double))
                {
                    reg.Comment.ViewType = RegViewType.Double;
                    reg.Int64 = BitConverter.ToInt64(BitConverter.GetBytes((double)val), 0);
                }
                else if (type == typeof(long))
                {
                    reg.Comment.ViewType = RegViewType.Long;
                    reg.Int64 = (long)val;


                }
                else if (type == typeof(ulong))
                {
                    reg.Comment.ViewType = RegViewType.ULong;
                    reg.Int64 = BitConverter.ToInt64(BitConverter.GetBytes((ulong)val), 0);
                }
                else if (type == typeof(float))
                {
                    reg.Comment.ViewType = RegViewType.Float;
                    reg.Int32 = BitConverter.ToInt32(BitConverter.GetBytes((float)val), 0);
                }
                else if (type == typeof(uint))
                {
                    reg.Comment.ViewType = RegViewType.UInt32;
                    reg.Int32 = BitConverter.ToInt32(BitConverter.GetBytes((uint)val), 0);
                }
                else if (type == typeof(int))
                {
                    reg.Comment.ViewType = RegViewType.Int32;
                    reg.Int32 = (int)val;

                }
                else if (type == typeof(ushort))
                {
                    reg.Comment.ViewType = RegViewType.UShort;
                    reg.Short = BitConverter.ToInt16(BitConverter.GetBytes((ushort)val), 0);
                }
                else if (type == typeof(short))
                {
                    reg.Comment.ViewType = RegViewType.Short;
                    reg.Short = (short)val;
                }
                else
                {
                    reg.Comment.ViewType = RegViewType.String;
                    reg.StringValue = string.Format("{0}", val);
                }

                reg.LastUpdateTime = DateTime.Now;
            }
            else
            {
                reg.LastUpdateTime = DateTime.Now;
            }
        }

        /// <summary>
        /// 读取非连续的寄存器值
        /// </summary>
        /// <param name="regNames">\tUa3|\\pm3200.pivari1|\\pm3200.pivari2\</param>
        private Dictionary<string, RegInfo> ReadNReg(List<string> regNames)
        {
            // Reads all names in one call. It returns null when the result is null or its count
            // differs from the request, so the whole batch is dropped; otherwise results are
            // matched by position. Names must be distinct, because Dictionary.Add throws on a
            // repeat.
            string[] regs = regNames.ToArray();
            var vals = _opcUaClient.ReadNodes(regs);

            if (vals?.Count != regs.Length)
            {
                return null;
            }

            Dictionary<string, RegInfo> dic = new Dictionary<string, RegInfo>();
            for (int i = 0; i < regs.Length; i++)
            {
                var reg = new RegInfo(this, regs[i]);

                var val = vals[i]?.Value;
                ValToRegInfo(reg, val);
                dic.Add(reg.RegName, reg);
            }


            return dic;
        }

        /// <summary>
        /// The length argument is ignored. Parts are split on '|' but not trimmed, so " a" keeps
        /// its space.
        /// </summary>
        public override Dictionary<string, RegInfo> ReadNReg(string regName, int length = 1)
        {
            return ReadNReg(regName.Split('|').ToList());
        }

        /// <summary>
        /// Makes no server call. It returns placeholder registers with a String view type, one per
        /// '|'-separated name, and a repeated name makes Add throw.
        /// </summary>
        public override Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {
            if (string.IsNullOrEmpty(regNameRange))
            {
                return new Dictionary<string, RegInfo>();
            }

            string[] regs = regNameRange.Split('|');

            Dictionary<string, RegInfo> dic = new Dictionary<string, RegInfo>();
            foreach (var item in regs)
            {
                dic.Add(item, new RegInfo()
                {
                    RegName = item,
                    Protocol = this,
                    Comment = new RegAnnotation
                    {
                        ViewType = RegViewType.String
                    }
                });
            }
            return dic;
        }

        #region dispose
        /// <summary>
        /// IsDisposed is set first and ConnectLock last, so the connect thread wakes from its wait,
        /// sees the flag and leaves its loop.
        /// </summary>
        public override void Dispose()
        {
            IsDisposed = true;


            _opcUaClient.RemoveAllSubscription();
            _opcUaClient.Disconnect();
            Opc.Ua.Utils.Tracing.TraceEventHandler -= Tracing_TraceEventHandler;

            base.Dispose();

            ConnectLock.Set();
        }
        #endregion



        #region
        private Thread connectingThread;



        private Dictionary<string, Type> _writeTagTypes;
        private ILookup<string, long> _readAddressMap;

        /// <summary>
        /// Built once by OnBeforeScan. Registers added to ListenReg later are in no group, so
        /// OnScan does not read them and they are updated only through the subscription.
        /// </summary>
        private Dictionary<string, Dictionary<string, RegInfo>> ListeRegAreaGroup = new Dictionary<string, Dictionary<string, RegInfo>>();
        private bool IsDisposed;

        #endregion


        #region 静态方法, 可其他设备共用

        /// <summary>
        /// Returns a connected client, or null after disconnecting it when the connection fails or
        /// anything throws, including a bad certificate. Unlike the device's connect thread, it
        /// applies config.Timeout as the operation timeout, and it sets the log file only after a
        /// successful connect.
        /// </summary>
        public static OpcUaClient CreateRunClient(OpcUaConfig config)
        {
            OpcUaClient client = new OpcUaClient();
            try
            {
                client.UseSecurity = config.UseSecurity;
                switch (config.LoginMode)
                {
                    case LoginMode.Anonymous:
                        client.UserIdentity = new UserIdentity(new AnonymousIdentityToken());
                        break;
                    case LoginMode.Certificate:
                        var clientCertificate = new X509Certificate2(config.CertPath, config.CertKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                        client.UserIdentity = new UserIdentity(clientCertificate);
                        break;
                    case LoginMode.Username:
                        client.UserIdentity = new UserIdentity(config.UserName, config.Password);
                        break;
                }
                client.AppConfig.TransportQuotas.OperationTimeout = config.Timeout;

                client.ConnectServer(config.UAUrl);
                if (client.Connected == false)
                {
                    System.Diagnostics.Trace.WriteLine(config.UAUrl + " 连接失败");
                    client.Disconnect();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(config.UAUrl + " 连接成功");
                    if (config.OutputLog)
                    {
                        client.SetLogPathName(config.LogPath + "opcua.log", true);
                    }

                    return client;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex?.Message ?? "");
                client.Disconnect();
            }

            return null;
        }

        /// <summary>
        /// Opens a client and closes it at once; returns true only if the connection succeeded.
        /// </summary>
        public static bool ServerTest(OpcUaConfig config)
        {
            var client = CreateRunClient(config);
            if (client != null)
            {
                client.Disconnect();
                return true;
            }

            return false;
        }


        /// <summary>
        /// 获取服务器根节点
        /// </summary>
        public static ReferenceDescriptionCollection GetServerRootNode(Session session)
        {
            // The children of the standard Objects folder serve as the server's root nodes.
            return GetChildNode(session, ObjectIds.ObjectsFolder);
        }


        /// <summary>
        /// 获取指定节点的子节点
        /// </summary>
        public static ReferenceDescriptionCollection GetChildNode(Session session, NodeId parentNode)
        {
            // Browses forward along both Aggregates and Organizes references, subtypes included,
            // so that child components and properties as well as folder contents are found; both
            // requests go to FormUtils.Browse together.
            BrowseDescriptionCollection nodesToBrowse = new BrowseDescriptionCollection();
            BrowseDescription nodeToBrowse1 = new BrowseDescription
            {
                NodeId = parentNode,
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.Aggregates,
                IncludeSubtypes = true,
                NodeClassMask = (uint)255,
                ResultMask = (uint)63
            };
            BrowseDescription nodeToBrowse2 = new BrowseDescription
            {
                NodeId = parentNode,
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.Organizes,
                IncludeSubtypes = true,
                NodeClassMask = (uint)255,
                ResultMask = (uint)63
            };
            nodesToBrowse.Add(nodeToBrowse1);
            nodesToBrowse.Add(nodeToBrowse2);
            return FormUtils.Browse(session, nodesToBrowse, false);
        }


        /// <summary>
        /// 获取节点的属性
        /// </summary>
        /// <param name="session"></param>
        /// <param name="nodeIds"></param>
        public static DataValue[] ReadOneNodeFiveAttributes(Session session, List<NodeId> nodeIds)
        {
            // Requests five attributes per node in a fixed order: DataType, Value, AccessLevel,
            // DisplayName and Description. The flat result puts node k at indexes 5k to 5k+4, so
            // for two nodes the second node's Value is at index 6. A null or empty list returns
            // null.
            ReadValueIdCollection readValueIds = new ReadValueIdCollection();
            if (nodeIds != null && nodeIds.Count != 0)
            {
                foreach (var id in nodeIds)
                {
                    readValueIds.Add(new ReadValueId() { NodeId = id, AttributeId = Attributes.DataType });
                    readValueIds.Add(new ReadValueId() { NodeId = id, AttributeId = Attributes.Value });
                    readValueIds.Add(new ReadValueId() { NodeId = id, AttributeId = Attributes.AccessLevel });
                    readValueIds.Add(new ReadValueId() { NodeId = id, AttributeId = Attributes.DisplayName });
                    readValueIds.Add(new ReadValueId() { NodeId = id, AttributeId = Attributes.Description });
                }

                DataValueCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;
                var client = session as SessionClient;
                client.Read(null, 0.0, TimestampsToReturn.Neither, readValueIds, out results, out diagnosticInfos);
                // These calls throw when the response does not match the request, so a short or
                // mismatched reply never reaches the caller.
                ClientBase.ValidateResponse(results, readValueIds);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, readValueIds);
                return results.ToArray();
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Only the first parameter is written; an empty array makes First throw.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return (ExecuteResult<bool>)_opcUaClient.WriteNode(regName, @params.First());
        }

        public override ExecuteResult<bool> WriteObject(string regName, Encoding encoding, params object[] objs)
        {
            return (ExecuteResult<bool>)_opcUaClient.WriteNode(regName, objs.First());
        }

        protected override ExecuteResult<bool> WriteBit(string regName, bool value)
        {
            return base.WriteBit(regName, value);
        }

        /// <summary>
        /// Keys and values are read from the same dictionary, so their orders match. Only the first
        /// element of each array is written, and an empty array throws.
        /// </summary>
        public override bool WriteMulReg(Dictionary<string, object[]> values, Encoding encoding = null)
        {
            var regs = values.Keys.ToArray();
            var vals = values.Values.Select(t => t.First()).ToArray();
            return _opcUaClient.WriteNodes(regs, vals);
        }

        /// <summary>
        /// The strings are passed to the client as they are, with no conversion here.
        /// </summary>
        public override bool WriteMulReg(Dictionary<string, string> values, Encoding encoding = null)
        {
            var regs = values.Keys.ToArray();
            var vals = values.Values.ToArray();
            return _opcUaClient.WriteNodes(regs, vals);
        }
    }

    /// <summary>
    /// OpcUa事件传输
    /// </summary>
    public class OpcUaStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Opc通道是否出错
        /// </summary>
        public bool Error { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// A normal event shows the time with two spaces on each side, followed by the text; an
        /// error shows only the marker, without its text.
        /// </summary>
        public override string ToString()
        {
            return !Error ? string.Format("[正常]{0:  yyyy-MM-dd HH:mm:ss  }{1}", Time, Text) : "[异常]";
        }

    }


    public class OpcNodeAttribute
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public Opc.Ua.StatusCode StatusCode { get; set; }
        public object Value { get; set; }




    }
}
