/*
 * Relays bytes between a source and a destination channel built from one transmit config, counts
 * the traffic in Monitor and re-raises received data as events. The constructor looks up the
 * channel types, builds both channels through CreateComm, starts a one-second timer and hooks the
 * DataReceived handlers; Dispose stops the timer, unhooks the handlers and disposes the channels.
 * TransmitModel picks the direction: source data goes to the destination under TwoWay or
 * OnlySource, and destination data goes back under TwoWay or OnlyToSource. On each tick the timer
 * closes idle source sessions, restarts a silent non-server source, and keeps destination sessions
 * closed while a TcpServer source has no clients.
 */
using Newtonsoft.Json;
using SCADA;
using SCADA.Comm;
using SCADA.CommonLib;
using LoggerHelper = SCADA.CommonLib.LoggerHelper;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Timers;

namespace SCADA_DAQ.Plugin.Machine.DataTransmit
{
    /// <summary>
    /// 数据转发信息类
    /// </summary>
    public class DataTransmitTask : ObservableObject, IDisposable
    {
        [JsonIgnore]
        public IApp AppRuntime { get; private set; }

        public DataTransmitItemConfig Config { get; private set; }

        public DataTransmitMonitor Monitor { get; private set; }

        [JsonIgnore]
        public log4net.ILog Log { get; private set; }

        [JsonIgnore]
        public IComm SrcComm { get; set; }

        [JsonIgnore]
        public IComm DstComm { get; set; }
        /// <summary>
        /// Static cache shared by every task, filled once by the first constructor from
        /// DataTransmitComms; CreateComm matches channel names against the FullName of these types.
        /// </summary>
        private static List<Type> DataTransmitSrc { get; set; }

        /// <summary>
        /// 数据转发手段，串口、Tcp，UDP
        /// </summary>
        public static List<Type> DataTransmitComms
        {
            get
            {
                // Builds a new list on each read: registered comm ways are narrowed to SerialComm
                // and TcpComm, and TcpServer and UdpComm are appended whether or not they are
                // registered.
                var lstic = DeviceHelper.GetInstance().CommWays.Values
                    .Where(t => t == typeof(SerialComm) || t == typeof(TcpComm))
                    .ToList();
                lstic.Add(typeof(TcpServer));
                lstic.Add(typeof(UdpComm));
                return lstic;
            }
        }
        public event EventHandler<DataReceivedEventArg> RxDataReceived;
        public event EventHandler<DataReceivedEventArg> TxDataSend;

        public DataTransmitTask(IApp app, DataTransmitItemConfig config)
        {
            Monitor = new DataTransmitMonitor();
            Log = LoggerHelper.Logger.CreateLogger(config.TransmitTask);
            this.AppRuntime = app;
            this.Config = config;
            if (DataTransmitSrc == null)
            {
                DataTransmitSrc = DataTransmitComms;
            }
            config.ScrChannelType = DeviceHelper.GetInstance().CommWays[config.SrcChannel];
            config.DstChannelType = DeviceHelper.GetInstance().CommWays[config.DstChannel];
            SrcComm = CreateComm(config.SrcChannel, config.SrcComInfo);
            DstComm = CreateComm(config.DstChannel, config.DstComInfo);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the state check can
            // run at the same time as the DataReceived handlers that update Monitor.
            StateCheckTime.Start();
            StateCheckTime.Elapsed += StateCheckTime_Elapsed;
            if (SrcComm != null)
            {
                SrcComm.DataReceived += SrcComm_DataReceived;
            }
            else
            {
                Log?.Warn($"数据转发【{config.TransmitTask}】源通道加载失败,通道类型:【{config.SrcChannel}】,参数:{JsonHelper.JsonSerialize(config.SrcComInfo)}");
            }
            if (DstComm != null)
            {
                DstComm.DataReceived += DstComm_DataReceived;
            }
            else
            {
                Log?.Warn($"数据转发【{config.TransmitTask}】分发通道加载失败,通道类型:【{config.DstChannel}】,参数:{JsonHelper.JsonSerialize(config.DstComInfo)}");
            }
            // Lets the task refuse new destination clients while a TcpServer source has no
            // sessions.
            if (DstComm is TcpServer dstTb)
            {
                dstTb.NewSessionAccepted += Server_NewSessionAccepted;
            }
            IsNewItem = false;
            IsModified = false;
        }

        /// <summary>
        /// Starts at construction time, so a non-server source is not restarted until more than
        /// Timeout seconds have passed.
        /// </summary>
        private DateTime lastSrcRestart { get; set; } = DateTime.Now;

        private Timer StateCheckTime { get; set; } = new Timer(1000);

        private void StateCheckTime_Elapsed(object sender, ElapsedEventArgs e)
        {
            var t = DateTime.Now;
            if (DstComm is TcpServer dstTb)
            {
                // Without a source client there is nothing to relay, so destination sessions are
                // closed. The close call goes to the destination server with its own session IDs.
                if (SrcComm is TcpServer stb && stb.GetSessions().Count <= 0)
                {
                    foreach (var item in dstTb.GetSessions())
                    {
                        dstTb.CloseSocket(item.SessionID);
                    }
                }
                Monitor.DstClientCount = dstTb.GetSessions().Count;
            }
            else if (DstComm is BaseComm dbc)
            {
                // A non-server channel counts as one client when connected and as zero otherwise.
                Monitor.DstClientCount = dbc.ConnectState == ConnectStates.Connected ? 1 : 0;
            }
            if (SrcComm is TcpServer srctb)
            {
                foreach (var item in srctb.GetSessions())
                {
                    var span = t - item.LastDataReceivedTime;
                    // The comparison is strict: with Timeout 30, a session silent for 31 seconds
                    // is closed, one silent for exactly 30 is kept.
                    if (span.TotalSeconds > Config.SrcComInfo.Timeout)
                    {
                        srctb.CloseSocket(item.SessionID);
                    }
                }
                Monitor.SrcClientCount = srctb.GetSessions().Count;
            }
            else if (SrcComm is BaseComm dbc)
            {
                Monitor.SrcClientCount = dbc.ConnectState == ConnectStates.Connected ? 1 : 0;
                var span = t - lastSrcRestart;
                // Both checks must pass: more than Timeout seconds since the last restart and
                // since the last received data. With Timeout 10 and no data, Restart runs about
                // once every 11 ticks, not on every tick.
                if (span.TotalSeconds > Config.SrcComInfo.Timeout)
                {
                    span = t - Monitor.LastReceiveDate;
                    if (span.TotalSeconds > Config.SrcComInfo.Timeout)
                    {
                        lastSrcRestart = t;
                        dbc.Restart();
                    }
                }

            }
        }
        /// <summary>
        /// Cancels the accept only when the source is a TcpServer with no sessions; with any other
        /// source type every destination client is accepted.
        /// </summary>
        private void Server_NewSessionAccepted(object sender, NewSessionAcceptedEventArgs e)
        {
            if (SrcComm is TcpServer stb && stb.GetSessions().Count <= 0)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Picks the channel type whose FullName equals commName and returns null for an unknown
        /// name, which the constructor logs as a warning. commParameter is cast with as, so it must
        /// be the matching config class or the property reads throw NullReferenceException.
        /// </summary>
        private IComm CreateComm(string commName, BaseDataTransmitCom commParameter)
        {
            var t = DataTransmitSrc.FirstOrDefault(c => c.FullName == commName);
            if (t == typeof(TcpComm))
            {
                var tbp = commParameter as TcpTransmitConfig;
                return new TcpComm(new NetConfig
                {
                    LocalIPAddress = tbp.LocalIPAddress,
                    LocalPort = tbp.LocalPort,
                    RemoteIPAddress = tbp.IPAddress,
                    RemotePort = tbp.Port,
                });
            }
            else if (t == typeof(UdpComm))
            {
                // UDP reads TcpTransmitConfig, which UdpTransmitConfig derives from, so both
                // classes pass the cast.
                var udp = commParameter as TcpTransmitConfig;
                return new UdpComm(new NetConfig
                {
                    LocalIPAddress = udp.LocalIPAddress,
                    LocalPort = udp.LocalPort,
                    RemoteIPAddress = udp.IPAddress,
                    RemotePort = udp.Port,
                });
            }
            else if (t == typeof(TcpServer))
            {
                // The server is built from LocalPort alone.
                return new TcpServer((commParameter as TcpServerTransmitConfig).LocalPort);
            }
            else if (t == typeof(SerialComm))
            {
                var sp = commParameter as SerialTransmitConfig;
                return new SerialComm(new SerialPort()
                {
                    PortName = sp.PortName,
                    StopBits = sp.StopBits,
                    BaudRate = sp.BaudRate,
                    Parity = sp.Parity,
                    DataBits = sp.DataBits,
                });
            }
            return null;
        }
        /// <summary>
        /// When the source is a TcpServer the sender may be a Session, whose ID then appears in the
        /// log; otherwise the Fr field is empty.
        /// </summary>
        private void SrcComm_DataReceived(object sender, DataReceivedEventArg e)
        {
            Monitor.RxPackageCount++;
            Monitor.RxCount += e.ReceivedData.Count;
            // The bytes are copied into an array, so Monitor keeps a snapshot of the last packet.
            Monitor.LastReceiveBytes = e.ReceivedData.ToArray();
            Monitor.LastReceiveDate = DateTime.Now;
            if (Config.OutputMessage)
            {
                Log?.Debug($"RX:{Monitor.RxCount},Fr={(sender as Session)?.SessionID},Len={e.ReceivedData.Count}");
            }
            if (Config.TransmitModel == TransmitModel.TwoWay || Config.TransmitModel == TransmitModel.OnlySource)
            {
                // The send result is ignored, and the event below is raised whether or not
                // anything was forwarded.
                DstComm?.SendBytes(e.ReceivedData);
            }
            RxDataReceived?.Invoke(this, e);
        }
        /// <summary>
        /// Data arriving from the destination is counted on the Tx side of Monitor, since from the
        /// source's view it is what gets sent back.
        /// </summary>
        private void DstComm_DataReceived(object sender, DataReceivedEventArg e)
        {
            Monitor.TxPackageCount++;
            Monitor.TxCount += e.ReceivedData.Count;
            Monitor.LastSendBytes = e.ReceivedData.ToArray();
            Monitor.LastSendDate = DateTime.Now;
            if (Config.OutputMessage)
            {
                Log?.Debug($"TX:{e.ReceivedData.ByteToHexStr()},Fr={(sender as Session)?.SessionID},Len={e.ReceivedData.Count}");
            }
            if (Config.TransmitModel == TransmitModel.TwoWay || Config.TransmitModel == TransmitModel.OnlyToSource)
            {
                SrcComm?.SendBytes(e.ReceivedData);
            }
            TxDataSend?.Invoke(this, e);
        }

        /// <summary>
        /// Sends to the source channel, not the destination. Null or empty data returns false
        /// without counting; otherwise TxCount grows before the send, even if it fails, and
        /// TxPackageCount is left unchanged.
        /// </summary>
        public bool SendBytes(List<byte> data)
        {
            if (data?.Count > 0)
            {
                Monitor.TxCount += data.Count;
                return SrcComm?.SendBytes(data) ?? false;
            }
            return false;
        }

        public void Dispose()
        {
            // Stopping the timer does not wait for a tick already running, so one state check can
            // still touch the channels during disposal.
            StateCheckTime.Stop();
            StateCheckTime.Elapsed -= StateCheckTime_Elapsed;
            if (SrcComm != null)
            {
                SrcComm.DataReceived -= SrcComm_DataReceived;
            }
            if (DstComm != null)
            {
                DstComm.DataReceived -= DstComm_DataReceived;
            }
            if (DstComm is TcpServer dstTb)
            {
                dstTb.NewSessionAccepted -= Server_NewSessionAccepted;
            }
            (SrcComm as IDisposable)?.Dispose();
            (DstComm as IDisposable)?.Dispose();
        }
    }
}
