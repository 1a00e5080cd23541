/*
 * Edits the connection settings for an OPC DA server: the address, Prog Id and CLSID, on top of
 * the shared settings inherited from BaseCommViewModel. The command built in the constructor
 * enumerates the OPC DA 1.0, 2.0 and 3.0 servers at ServerAddress into ServerList, keyed by server
 * name. Picking a name in Name then copies that server's CLSID. The explicit conversion turns the
 * view model into an OpcDaCommConfig, and ToString writes text that UpdatePropertyByStr parses
 * back into the address and CLSID.
 */
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using SCADA.CommConfig;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonLib;
using SCADA.OpcDa;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// OPC DA通讯配置
    /// </summary>
    public class OpcDaCommViewModel : BaseCommViewModel
    {
        public OpcDaCommViewModel()
        {
            // Each protocol version is queried in its own try, so a failure for one version only
            // appends its message and the remaining versions are still queried.
            EnumServerCommand = new DelegateCommand(() =>
             {
                 OpcServerList list = new OpcServerList();
                 OPCServerInfo[] opcServerInfo10 = new OPCServerInfo[0];
                 OPCServerInfo[] opcServerInfo20 = new OPCServerInfo[0];
                 OPCServerInfo[] opcServerInfo30 = new OPCServerInfo[0];
                 string message = string.Empty;
                 try
                 {
                     Trace.WriteLine("正在枚举 " + ServerAddress + " 上的OPCDA1.0 服务器");
                     list.ListAllData10(ServerAddress, out opcServerInfo10);
                     // A null 1.0 or 2.0 result becomes an empty array; the 3.0 result is left as
                     // returned and replaced only at the Concat.
                     opcServerInfo10 = opcServerInfo10 ?? new OPCServerInfo[0];
                 }
                 catch (Exception ex)
                 {
                     message += ex.Message;
                 }

                 try
                 {
                     Trace.WriteLine("正在枚举 " + ServerAddress + " 上的OPCDA2.0 服务器");
                     list.ListAllData20(ServerAddress, out opcServerInfo20);
                     opcServerInfo20 = opcServerInfo20 ?? new OPCServerInfo[0];
                 }
                 catch (Exception ex)
                 {
                     message += ex.Message;
                 }
                 try
                 {
                     Trace.WriteLine("正在枚举 " + ServerAddress + " 上的OPCDA3.0 服务器");
                     list.ListAllData30(ServerAddress, out opcServerInfo30);
                 }
                 catch (Exception ex)
                 {
                     message += ex.Message;
                 }
                 try
                 {
                     // Both must be null before the errors are shown. If only the 3.0 result is
                     // null, the Concat below treats it as empty.
                     if (opcServerInfo20 == null && opcServerInfo30 == null)
                     {
                         MessageBox.Show(message);
                     }
                     else
                     {
                         // Servers are grouped by name across versions and the first of each group
                         // is kept, so a name reported by both 1.0 and 3.0 keeps its 1.0 entry.
                         var allData = opcServerInfo10.Concat(opcServerInfo20).Concat(opcServerInfo30 ?? new OPCServerInfo[0]).ToLookup(t=>t.ServerName);
                         ServerList = allData.ToDictionary(t => t.Key, t => t.FirstOrDefault());
                     }
                 }
                 catch (Exception ex)
                 {
                     // Failures while merging are only written to the trace, and ServerList keeps
                     // its previous value.
                     Trace.TraceError($"{ex}");
                 }
             }, () => { return true; })
            {
                // The Prog Id field refers to this command through CommandBindingPath; it is shown
                // as an image with a tooltip, and its can-execute check always returns true.
                ButtonStyle = ControlStyle.Primary,
                Icon = new PackIconMaterial { Kind = PackIconMaterialKind.Memory },
                DisplayModel = DisplayModel.Image,
                ToolTip = "枚举服务器"
            };
        }
        /// <summary>
        /// Defaults to the local machine and is written as an XML attribute, while Name is excluded
        /// from XML.
        /// </summary>
        private string _serverAddress = "127.0.0.1";
        /// <summary>
        /// 对方服务器IP地址
        /// </summary>
        [AutoViewProperty("IP地址", Icon = "Server", IsReadOnly = true)]
        [XmlAttribute]
        public string ServerAddress
        {
            get
            {
                return _serverAddress;
            }
            set
            {
                if (value != _serverAddress)
                {
                    _serverAddress = value;
                    OnPropertyChanged(nameof(ServerAddress));
                }
            }
        }

        private string _Name;
        /// <summary>
        /// OPC服务器Prog Id
        /// </summary>
        [AutoViewProperty("Prog Id", Icon = "Server", CommandBindingPath = nameof(EnumServerCommand), OptionItemsSource = nameof(ServerList), DisplayMemberPath = "Key", SelectedValuePath = "Key")]
        [XmlIgnore]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    // Choosing an enumerated server copies its CLSID. For a list built by
                    // EnumServerCommand the key is the server name, so assigning ServerName back
                    // to Name sees an unchanged value and does not recurse.
                    if (string.IsNullOrEmpty(value) == false && ServerList != null&&ServerList.ContainsKey(value))
                    {
                        var serverInfo = ServerList[value];
                        Name = serverInfo.ServerName;
                        CLSID = serverInfo.ClsID;
                    }
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        private Guid _CLSID;
        /// <summary>
        /// OPC组件CLSID标识
        /// </summary>
        public Guid CLSID
        {
            get
            {
                return _CLSID;
            }
            set
            {
                if (value != _CLSID)
                {
                    _CLSID = value;
                    OnPropertyChanged(nameof(CLSID));
                }
            }
        }

        private DelegateCommand _EnumServerCommand;
        /// <summary>
        /// The command and the server list exist only at runtime and are excluded from both XML and
        /// JSON.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public DelegateCommand EnumServerCommand 
        {
            get
            {
                return _EnumServerCommand;
            }
            set
            {
                if (value != _EnumServerCommand)
                {
                    _EnumServerCommand = value;
                    OnPropertyChanged(nameof(EnumServerCommand));
                }
            }
        }

        private Dictionary<string, OPCServerInfo> _ServerList;
        [XmlIgnore]
        [JsonIgnore]
        public Dictionary<string, OPCServerInfo> ServerList
        {
            get
            {
                return _ServerList;
            }
            set
            {
                if (value != _ServerList)
                {
                    _ServerList = value;
                    OnPropertyChanged(nameof(ServerList));
                }
            }
        }

        /// <summary>
        /// 将当前对象转换成通用通讯参数对象
        /// </summary>
        /// <param name="viewModel"></param>
        public static explicit operator OpcDaCommConfig(OpcDaCommViewModel viewModel)
        {
            // A null view model converts to a null config instead of throwing.
            if (viewModel is null)
            {
                return null;
            }
            OpcDaCommConfig commConfig = new OpcDaCommConfig();
            commConfig.ServerAddress = viewModel.ServerAddress;
            commConfig.Name = viewModel.Name;
            // The CLSID is stored as text in the Guid's default hyphenated form, and CanShare is
            // false in the converted config regardless of the view model.
            commConfig.CLSID = viewModel.CLSID.ToString();
            commConfig.MinInterval= viewModel.MinInterval;
            commConfig.Timeout= viewModel.Timeout;
            commConfig.ShareComm= viewModel.ShareComm;
            commConfig.CanShare = false;
            return commConfig;
        }
        /// <summary>
        /// 根据当前对象状态输出一个描述性的通道名
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The output has no "[" and its CLSID has no trailing comma; the comma-separated
            // branch of UpdatePropertyByStr reads it back.
            return $"{ServerAddress},ProgramId:{Name},CLSID:{CLSID}";
        }

        /// <summary>
        /// 从文本描述中更新当前对象的状态
        /// </summary>
        /// <param name="str"></param>
        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }
                string ipAddress = "";
                string progId ;
                // Two text layouts are accepted. A comma-separated one where fields end with
                // commas or the text end, and a bracketed one ending in "]" where fields end with whitespace. Only
                // the address and the CLSID are applied.
                if (!str.EndsWith("]") && str.Contains(","))
                {
                    ipAddress= str.Split(',')[0];
                    var timeout = Regex.Match(str,@"(?<=(Timeout|T):)\d+?(?=\,)").Value;
                    progId = Regex.Match(str, @"(?<=CLSID:)\S+?(?=\,|$)").Value;
                }
                else
                {

                    // In the bracketed layout the address is the leading non-space run just before
                    // "[", and the CLSID is the longest non-space run after "CLSID:" that is
                    // followed by whitespace.
                    ipAddress = Regex.Match(str, @"^\S+(?=\[)").Value;
                    var progIdStr = Regex.Match(str, @"(?<=ProgramId:)\S+(?=\s)").Value;
                    progId = Regex.Match(str, @"(?<=CLSID:)\S+(?=\s)").Value;
                }
                ServerAddress = ipAddress;
                // Guid.Parse throws on text that is not a GUID, including an empty match; the
                // catch then leaves ServerAddress already updated but CLSID and ShareComm
                // unchanged.
                CLSID = Guid.Parse(progId);
                // A successfully parsed channel is always marked as not shared.
                ShareComm = false;
            }
            catch (Exception ex)
            {

            }
        }

    }
}
