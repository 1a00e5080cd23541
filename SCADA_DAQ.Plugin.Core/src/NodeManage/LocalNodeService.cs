using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Core.NodeManage
{
    /// <summary>
    /// 本地节点服务:在UDP端口上应答节点发现("Who is JALVEVIK node"),扫描IP范围内的节点,
    /// 并提供节点的远程调用(GetClinetInfo、ComputerInfoUpdate、SoftwareUpdate)
    /// </summary>
    [DisplayName("节点服务")]
    [Description("应答节点发现,扫描局域网内的节点")]
    public class LocalNodeService : BaseService<LocalNodeServiceConfig>
    {
        private const string NodeDiscoverMessage = "Who is JALVEVIK node\r\n";

        private const string NodeDiscoverRspMessage = "I'm JALVEVIK node";

        /// <summary>
        /// 扫描时等待应答的时间(ms)
        /// </summary>
        private const int ScanTimeout = 2000;

        private UdpClient udpServer;

        public LocalNodeService(LocalNodeServiceConfig config) : base(config)
        {
        }

        public override bool Start()
        {
            udpServer = new UdpClient();
            udpServer.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpServer.Client.Bind(new IPEndPoint(IPAddress.Any, Config.Port));
            RpcService.GetInstance().Regiseter(this);
            base.Start();
            Task.Run(Listen);
            return true;
        }

        public override bool Stop()
        {
            udpServer?.Close();
            return base.Stop();
        }

        private async Task Listen()
        {
            var server = udpServer;
            while (IsRunning)
            {
                try
                {
                    var received = await server.ReceiveAsync();
                    if (Encoding.UTF8.GetString(received.Buffer) == NodeDiscoverMessage)
                    {
                        var reply = Encoding.UTF8.GetBytes(NodeDiscoverRspMessage + JsonHelper.JsonSerialize(GetClinetInfo()));
                        await server.SendAsync(reply, reply.Length, received.RemoteEndPoint);
                    }
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// 本节点信息
        /// </summary>
        public NodeClientInfo GetClinetInfo()
        {
            return new NodeClientInfo
            {
                AppName = AppRuntime.RuntimeInfo.ProductName,
                UidVersion = AppRuntime.RuntimeInfo.UidVersion,
                ComputerTag = AppRuntime.SystemConfig.ComputerTag,
                ComputerName = Environment.MachineName,
                ComputerId = AppRuntime.RuntimeInfo.ComputerId,
                ClientId = AppRuntime.RuntimeInfo.ClientId,
                OSLoginUserName = Environment.UserName,
                OSVersion = Environment.OSVersion.ToString(),
                WWWRoot = AppRuntime.RuntimeInfo.WWWRoot,
                StartTime = AppRuntime.RuntimeInfo.StartTime,
            };
        }

        /// <summary>
        /// 修改本节点的计算机标签
        /// </summary>
        public bool ComputerInfoUpdate(string computerTag)
        {
            AppRuntime.SystemConfig.ComputerTag = computerTag;
            return true;
        }

        /// <summary>
        /// 检查并启动软件更新
        /// </summary>
        public bool SoftwareUpdate()
        {
            return VersionCheckService.Instance.CheckUpdate(AppRuntime).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 向IP范围内的每个地址(UDP,端口port)发送发现消息,收集以应答消息开头的回复;
        /// 应答消息后是节点信息的JSON,isZipCompress时为gzip压缩的JSON
        /// </summary>
        /// <param name="ipRanges">"起始IP-结束IP"或单个IP,多个用分号隔开</param>
        public async Task<List<NodeClientInfo>> IpScan(string ipRanges, int port, bool isZipCompress, string discoverMessage, string discoverRspMessage)
        {
            var nodes = new List<NodeClientInfo>();
            using (var client = new UdpClient(0))
            {
                client.EnableBroadcast = true;
                var request = Encoding.UTF8.GetBytes(discoverMessage);
                foreach (var range in (ipRanges ?? "").Split(';').Select(t => t.Trim()).Where(t => t.Length > 0))
                {
                    var ips = range.Split('-');
                    uint first = IPToInt(ips[0].Trim());
                    uint last = IPToInt(ips[ips.Length - 1].Trim());
                    for (uint ip = first; ip <= last && ip >= first; ip++)
                    {
                        await client.SendAsync(request, request.Length, new IPEndPoint(IPAddress.Parse(IntToIP(ip)), port));
                    }
                }
                var header = Encoding.UTF8.GetBytes(discoverRspMessage);
                var deadline = DateTime.Now.AddMilliseconds(ScanTimeout);
                while (true)
                {
                    var receive = client.ReceiveAsync();
                    var wait = deadline - DateTime.Now;
                    if (wait <= TimeSpan.Zero || await Task.WhenAny(receive, Task.Delay(wait)) != receive)
                    {
                        break;
                    }
                    var buffer = receive.Result.Buffer;
                    if (buffer.Length < header.Length || !buffer.Take(header.Length).SequenceEqual(header))
                    {
                        continue;
                    }
                    var body = buffer.Skip(header.Length).ToArray();
                    if (isZipCompress)
                    {
                        body = GzipHelper.DeCompress(body);
                    }
                    var info = JsonHelper.JsonDeserialize<NodeClientInfo>(Encoding.UTF8.GetString(body)) ?? new NodeClientInfo();
                    info.IpAddress = receive.Result.RemoteEndPoint.Address.ToString();
                    nodes.Add(info);
                }
            }
            return nodes;
        }

        /// <summary>
        /// IP地址转为整数(高位在前),如 192.168.1.2 → 0xC0A80102
        /// </summary>
        public static uint IPToInt(string ip)
        {
            var bytes = IPAddress.Parse(ip).GetAddressBytes();
            return (uint)bytes[0] << 24 | (uint)bytes[1] << 16 | (uint)bytes[2] << 8 | bytes[3];
        }

        /// <summary>
        /// 整数转为IP地址,IPToInt的逆运算
        /// </summary>
        public static string IntToIP(uint ip)
        {
            return $"{ip >> 24 & 0xFF}.{ip >> 16 & 0xFF}.{ip >> 8 & 0xFF}.{ip & 0xFF}";
        }
    }

    public class LocalNodeServiceConfig : ObservableObject
    {
        private int _Port = 7888;
        [AutoViewProperty("端口", Icon = "Ethernet")]
        public int Port
        {
            get { return _Port; }
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
    }
}
