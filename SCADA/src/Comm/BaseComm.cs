/*
 * Provides the abstract base for device communication links (serial, TCP/IP, RPC) that move bytes
 * between a device and a shared receive buffer. Subclasses supply SendBytes, RouteOK, Pause and
 * Resume, and report arriving bytes through OnDataReceived. When DataReceived has handlers,
 * arrivals are cut into frames and pushed to them; otherwise the bytes stay in ReceiveBuffer until
 * a ReadBytes call pulls a reply out. Each ReadBytes call holds _communicationLock and passes
 * ReceiveBuffer to a ResponseInfo, whose CheckResponseInfo decides how many leading bytes form a
 * reply; those bytes are then removed. A self-rearming timer polls RouteOK to keep State current,
 * and more than ten unanswered reads in a row trigger Restart (Pause, wait about 3 s, Resume).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace SCADA.Comm
{
    /// <summary>
    /// Contract a link exposes to its device: traffic counters, timing settings, connection events,
    /// and the send and read operations that BaseComm implements.
    /// </summary>
    public interface IComm
    {
        BaseDevice Owner { get; set; }

        string CommType { get; set; }

        long TxCount { get; set; }

        long RxCount { get; set; }

        long TxPackageCount { get; set; }

        long RxPackageCount { get; set; }

        /// <summary>
        /// Id用于通信复用
        /// </summary>
        string CommId { get; set; }

        /// <summary>
        /// 是否是模拟模式，不真正连接设备
        /// </summary>
        bool Simulated { get; set; }

        /// <summary>
        /// 每次通信之间的最小间隔
        /// 如果间隔太小，设备可能会连续发送应答，导致拼包错误
        /// </summary>
        int MinInterval { get; set; }

        /// <summary>
        /// Milliseconds to wait for a reply; BaseComm defaults it to 500.
        /// </summary>
        int RespondTimeOut { get; set; }

        bool IsDisposed { get; }

        string CommInfo { get; }

        void OnBeginConnect();

        void OnConnected();

        void OnUnConnected();

        /// <summary>
        /// 当数据正在接收时，触发该事件
        /// </summary>
        event EventHandler<DataReceivedEventArg> DataReceived;


        event EventHandler<BeginDataReceiveEventArg> BeginDataReceive;

        /// <summary>
        /// 当连接成功时触发
        /// </summary>
        event EventHandler Connected;

        /// <summary>
        /// 当连接状态变化时调用
        /// </summary>
        event EventHandler<ConnectStateChangedEventArgs> ConnectStateChanged;

        void Dispose();
        /// <summary>
        /// Integer form of the link's error code; GetErrorDes treats values of zero or less as no
        /// error.
        /// </summary>
        int FailCode { get; }
        ConnectStates ConnectState { get; set; }
        /// <summary>
        /// Good or Bad result of the periodic RouteOK poll, kept apart from ConnectState.
        /// </summary>
        CommWayState State { get; }        
        /// <summary>
        /// Frame descriptions used to split pushed data into separate events while DataReceived has
        /// handlers.
        /// </summary>
        System.Collections.Generic.List<ResponseInfo> ResponseInfos { get; set; }

        /// <summary>
        /// 发送字节
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        bool SendBytes(IEnumerable<byte> bytes);

        /// <summary>
        /// 校验Comm通信
        /// </summary>
        /// <returns></returns>
        bool RouteOK();

        /// <summary>
        /// 获取最近一个字节，如果没有数据，将等待超时
        /// </summary>
        /// <returns></returns>
        byte? ReceiveByte();

        /// <summary>
        /// Number of received bytes not yet consumed.
        /// </summary>
        int BytesToRead();

        /// <summary>
        /// 读取索引区的数据
        /// </summary>
        /// <param name="bytesToSend"></param>
        /// <param name="responseInfo"></param>
        /// <returns></returns>
        System.Collections.Generic.List<byte> ReadBytes(System.Collections.Generic.List<byte> bytesToSend, ResponseInfo responseInfo);

        /// <summary>
        /// Tries each description in order and returns the first reply that matches.
        /// </summary>
        System.Collections.Generic.List<byte> ReadBytes(System.Collections.Generic.List<byte> bytesToSend, List<ResponseInfo> responseInfos);

        /// <summary>
        /// 用于读取直接写入接收缓冲的报文
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <returns></returns>
        System.Collections.Generic.List<byte> ReadBytes(ResponseInfo responseInfo);

        /// <summary>
        /// 用于读取直接写入接收缓冲的报文
        /// Read Response Data from receive buffer
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <returns></returns>
        System.Collections.Generic.List<byte> ReadBytes(List<ResponseInfo> responseInfos);

        /// <summary>
        /// 报文无应答时可以重启连接
        /// </summary>
        void Restart();
    }
    /// <summary>
    /// 表示每个Device依赖的通信方式,可以是串口，Tcp/IP
    /// </summary>
    public abstract class BaseComm : BaseNotifyPropertyChanged, IComm, IDisposable
    {
        long _rxCount;
       

        public BaseDevice Owner { get; set; }

        /// <summary>
        /// 通信类型，目前有COM和NET（代理）、TcpBroadcast（网络广播）
        /// </summary>
        public string CommType { get; set; }

        /// <summary>
        /// 当前接收缓存区是否有处理器,主要用于通知通信方式是否有一个可用的数据通知回调处理器
        /// </summary>
        protected bool CanRaiseDataRevice
        {
            // True only while at least one handler is attached; OnDataReceived uses the same test
            // to choose between pushing frames and leaving bytes for pull reads.
            get { return DataReceived != null; }
        }
        long _TxCount;

        /// <summary>
        /// 发送的数据包数
        /// </summary>
        public long TxCount
        {
            get { return _TxCount; }
            set
            {
                // PropertyChanged is raised only on a real change, so writing the same value does
                // not refresh bound views; the other counters follow the same rule.
                if (value != _TxCount)
                {
                    _TxCount = value;
                    OnPropertyChanged("TxCount");
                }

            }
        }

        long _RxCount;

        /// <summary>
        /// 接收的字节数
        /// </summary>
        public long RxCount
        {
            get { return _RxCount; }
            set
            {
                if (value != _RxCount)
                {
                    _RxCount = value;
                    OnPropertyChanged("RxCount");
                }
            }
        }

        long _TxPackageCount;

        /// <summary>
        /// 发送的数据包数
        /// </summary>
        public long TxPackageCount
        {
            get { return _TxPackageCount; }
            set
            {
                if (value != _TxPackageCount)
                {
                    _TxPackageCount = value;
                    OnPropertyChanged("TxPackageCount");
                }
            }
        }

        long _RxPackageCount;

        /// <summary>
        /// 接收的数据包数
        /// </summary>
        public long RxPackageCount
        {
            get { return _RxPackageCount; }
            set
            {
                if (value != _RxPackageCount)
                {
                    _RxPackageCount = value;
                    OnPropertyChanged("RxPackageCount");
                }

            }
        }
        /// <summary>
        /// Remembers the description that was last handed the buffer, so Dispose can dispose the
        /// one an ongoing read is using.
        /// </summary>
        ResponseInfo CurrentResponseInfo { get; set; }

        public string CommId { get; set; }

        /// <summary>
        /// 是否为模拟通信，模拟的话，就不连接真正的协议栈
        /// </summary>
        public bool Simulated { get; set; }

        int _minInterval = 0;//维持一个最小的通信间隔时间

        public int MinInterval
        {
            get { return _minInterval; }
            set
            {
                // The setter always notifies, even for an unchanged value, and calls
                // OnCommInfoChanged so a subclass can rebuild CommInfo.
                _minInterval = value;
                OnPropertyChanged("MinInterval");
                OnCommInfoChanged();
            }
        }

        /// <summary>
        /// Also used as the age limit: buffered bytes older than this are dropped in OnDataReceived
        /// and OnBeginDataReceive.
        /// </summary>
        int _respondTimeOut = 500;

        /// <summary>
        /// 发送数据后如果将在该时间内无响应，将判断为设备无应答
        /// 单位毫秒
        /// </summary>
        public int RespondTimeOut
        {
            get { return _respondTimeOut; }
            set
            {
                _respondTimeOut = value;
                OnPropertyChanged("RespondTimeOut");
                OnCommInfoChanged();
            }
        }

        /// <summary>
        /// Hook for subclasses to refresh CommInfo after a timing setting changes; it does nothing
        /// here.
        /// </summary>
        internal virtual void OnCommInfoChanged()
        {
        }

        /// <summary>
        /// Compared with DateTime.UtcNow, so it is a UTC time of the latest arrival.
        /// </summary>
        internal DateTime LastDataReceivedTime { get; set; }

        public virtual void OnBeginConnect()
        {
        }

        public virtual void OnConnected()
        {
            // Connected is raised with null event args.
            Connected?.Invoke(this, null);
        }

        public virtual void OnUnConnected()
        {
        }

        /// <summary>
        /// Example: the 11th unanswered read in a row sets the value to 11; if State is Good,
        /// Restart runs on the caller's thread (blocking about 3 s) and the count returns to 0.
        /// While State is Bad the count keeps growing and no restart happens.
        /// </summary>
        protected int NoResponseCnt
        {
            get { return _NoReponseCnt; }
            set
            {
                _NoReponseCnt = value;
                //10次都无应答，尝试重新打开通信方式
                if (_NoReponseCnt > 10 && State == CommWayState.Good)
                {
                    Restart();
                    _NoReponseCnt = 0;
                }
            }
        }

        public int ReconnectTime { get; set; } = 10000; //10秒一次
        /// <summary>
        /// 当数据正在接收时，触发该事件
        /// </summary>
        public event EventHandler<DataReceivedEventArg> DataReceived;
        public event EventHandler<BeginDataReceiveEventArg> BeginDataReceive;
        /// <summary>
        /// 当连接成功时触发
        /// </summary>
        public event EventHandler Connected;
        public event EventHandler<ConnectStateChangedEventArgs> ConnectStateChanged;

        /// <summary>
        /// The args carry the new state, the previous state and a reason; the ConnectState setter
        /// passes an empty reason.
        /// </summary>
        protected virtual void OnConnectStateChanged(ConnectStates state, ConnectStates oldState, string reason)
        {
            ConnectStateChanged?.Invoke(this, new ConnectStateChangedEventArgs { ConnectState = state, OldState = oldState, Reason = reason });
        }

        /// <summary>
        /// Maps numeric fail codes to readable descriptions; subclasses fill it in InitErrorDic.
        /// </summary>
        internal Dictionary<int, string> _ErrorDic = new Dictionary<int, string>();

        /// <summary>
        /// Manual-reset signal: set on every arrival and reset by ReceiveByte when it takes the
        /// last buffered byte, so ReceiveByte blocks only when the buffer is empty.
        /// </summary>
        protected ManualResetEvent SocketWait { get; set; } = new ManualResetEvent(false);

        /// <summary>
        /// 记录上一次的通信时间
        /// </summary>
        protected DateTime LastPrintConnectLogTime { get; set; } = DateTime.UtcNow.AddMinutes(-10);

        protected bool IsPaused { get; set; }

        /// <summary>
        /// One-shot 10 ms timer started by InitTimer; when it elapses it signals
        /// _communicationLock.
        /// </summary>
        internal System.Timers.Timer _communicationInterval = new System.Timers.Timer(10);
        /// <summary>
        /// 通信锁用来确保同一条通信链路两次发送至少间隔10ms
        /// </summary>
        internal AutoResetEvent _communicationLock = new AutoResetEvent(true);//是否有一下通信过程
        /// <summary>
        /// One-shot route-check timer that its own handler re-arms, so checks never overlap.
        /// </summary>
        internal System.Timers.Timer tm_CheckRoute;

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public abstract bool SendBytes(IEnumerable<byte> bytes);

        /// <summary>
        /// The route is checked once on a worker task about 10 ms after construction, then each
        /// time tm_CheckRoute fires.
        /// </summary>
        protected BaseComm()
        {
            InitTimer();//初始化通信发送定时器
            InitErrorDic();//初始化本通信链路的错误字典

            // With AutoReset false, the next 3 s period starts only after the handler finishes, so
            // the check interval grows with the time each check takes.
            tm_CheckRoute = new System.Timers.Timer(3000) { AutoReset = false, Enabled = true };

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(10);
                CheckCommSate();
            });

            tm_CheckRoute.Elapsed += (s, e) =>
            {
                if (!IsDisposed)
                {
                    try
                    {
                        CheckCommSate();
                    }
                    catch (Exception ex)
                    {
                        // After a check throws, waits 2 s before re-arming, so a failing RouteOK
                        // is retried about every 5 s.
                        Thread.Sleep(2000);
                    }

                    if (!IsDisposed)
                    {
                        tm_CheckRoute.Enabled = true;
                    }
                }
            };
        }

        /// <summary>
        /// Maps RouteOK to Good or Bad. On Good it then sleeps up to 2 s in 100 ms steps, leaving
        /// early if disposed, so a healthy link is polled about every 5 s and a bad one about every
        /// 3 s plus RouteOK's own time.
        /// </summary>
        private void CheckCommSate()
        {
            CommWayState newState = RouteOK() ? CommWayState.Good : CommWayState.Bad;

            if (newState == CommWayState.Good)
            {
                if (State != newState)
                {
                    State = newState;
                }

                for (int i = 0; i < 20; i++)
                {
                    if (IsDisposed)
                        break;

                    Thread.Sleep(100);
                }
            }
            else
            {
                State = newState;
            }
        }

        /// <summary>
        /// Raises DataReceived with the session, not this link, as sender.
        /// </summary>
        protected void OnDataReceived(Session session, DataReceivedEventArg e)
        {
            DataReceived?.Invoke(session, e);
        }

        /// <summary>
        /// 接收到字节后触发
        /// </summary>
        /// <param name="newDatas"></param>
        protected void OnDataReceived(DataArrived newDatas)
        {
            // Signals first, so a ReceiveByte waiting on SocketWait wakes even when no handler is
            // attached.
            SocketWait.Set();

            // Keeps the byte and packet counters in step when arrivals come from several threads.
            lock (this)
            {
                RxCount += newDatas.ArrivedDataCount;
                RxPackageCount++;
            }

            // With no handlers the bytes stay in ReceiveBuffer for ReceiveBytes or ReceiveByte to
            // pull.
            if (DataReceived != null)
            {
                if (ResponseInfos?.Count > 0)
                {
                    foreach (var info in ResponseInfos)
                    {
                        info.ReceiveBuffer = ReceiveBuffer;
                        CurrentResponseInfo = info;

                        // CheckResponseInfo is called with a timeout of 0 here. Example: two
                        // complete 8-byte replies followed by 3 bytes give two events of 8 bytes
                        // each, and the 3 bytes stay in the buffer.
                        while (info.CheckResponseInfo(0, out var length))
                        {
                            List<byte> dataBytes = ReceiveBuffer.GetAndRemoveRange(0, length).ToList();

                            OnDataReceived(newDatas.Session, new DataReceivedEventArg
                            {
                                ReceivedData = dataBytes,
                                ResponseInfo = info,
                                Session = newDatas.Session
                            });
                        }

                        // Leftover bytes are discarded only when the last arrival is older than
                        // RespondTimeOut; newer leftovers wait for more data to complete the
                        // frame.
                        if (info.ReceiveBuffer.Count > 0)
                        {
                            lock (ReceiveBuffer)
                            {
                                //上次数据到达时间大于响应超时时间，且存在剩余数据
                                if ((DateTime.UtcNow - LastDataReceivedTime).TotalMilliseconds > RespondTimeOut && ReceiveBuffer.Count > 0)
                                {
                                    var discardBytes = ReceiveBuffer.GetAll();
                                    // Only the first 20 discarded bytes go into the debug line.
                                    ScadaExtersion.PrintDebugLine
                                        ($"{CommInfo} 数据因为超时而丢弃,丢弃的数据是 {ScadaExtersion.ByteToHexStr(discardBytes.Take(20))}");
                                    ReceiveBuffer.Clear();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without descriptions the whole buffer goes out as one event with a null
                    // ResponseInfo; Session is passed only as the sender here.
                    OnDataReceived(newDatas.Session, new DataReceivedEventArg
                    {
                        ReceivedData = ReceiveBuffer.GetAndRemoveRange(0, ReceiveBuffer.Count).ToList(),
                        ResponseInfo = null
                    });
                }
            }
        }

        //简单的IO直写Buffer不适合实时性要求高的场合
        //上一层应借助异步机制去实现采集的实时性
        internal List<byte> ReceiveBytes(ResponseInfo responseInfo)
        {
            if (IsDisposed)
                return null;

            responseInfo.ReceiveBuffer = ReceiveBuffer;
            CurrentResponseInfo = responseInfo;//借助该字段的值引发异常
            var matchResult = responseInfo.CheckResponseInfo(RespondTimeOut, out int receivedLength);

            if (matchResult)
            {
                NoResponseCnt = 0;
                //接收到数据了，就将其从缓冲中移除，否则这部分数据将导致丢包错误
                return ReceiveBuffer.GetAndRemoveRange(0, receivedLength).ToList();
            }
            else
            {
                NoResponseCnt++;
            }

            return null;
        }

        /// <summary>
        /// 接收多个相应类型的数据（使用比如多种数据类型数据采集）
        /// </summary>
        /// <param name="responseInfo"></param>
        /// <returns></returns>
        public List<byte> ReceiveBytes(IEnumerable<ResponseInfo> responseInfos)
        {
            foreach (var responseInfo in responseInfos)
            {
                responseInfo.ReceiveBuffer = ReceiveBuffer;
                CurrentResponseInfo = responseInfo;
                var matchResult = responseInfo.CheckResponseInfo(RespondTimeOut, out int receivedLength);

                if (matchResult)
                {
                    NoResponseCnt = 0;
                    //接收到数据了，就将其从缓冲中移除，否则这部分数据将导致丢包错误
                    return ReceiveBuffer.GetAndRemoveRange(0, receivedLength).ToList();
                }
                else
                {
                    if (IsDisposed)
                        return null;
                }
            }

            return null;
        }
        /// <summary>
        /// Looks up the current _commFailCode; returns null when the code is zero or below or has
        /// no dictionary entry.
        /// </summary>
        public string GetErrorDes()
        {
            if (_commFailCode > 0)
            {
                if (_ErrorDic.ContainsKey((int)_commFailCode))
                {
                    return _ErrorDic[(int)_commFailCode];
                }
            }

            return null;
        }

        /// <summary>
        /// Request and reply under the link lock: send, then wait for a matching reply. The lock is
        /// released on both the normal path and the exception path, and any exception gives null.
        /// The result of SendBytes is ignored.
        /// </summary>
        public virtual List<byte> ReadBytes(List<byte> bytesToSend, ResponseInfo responseInfo)
        {
            if (IsDisposed)
                return null;

            try
            {
                _communicationLock.WaitOne();
                SendBytes(bytesToSend);
                var result = ReceiveBytes(responseInfo);
                _communicationLock.Set();

                return result;
            }
            catch (Exception ex)
            {
                this._communicationLock.Set();
                return null;
            }
        }

        /// <summary>
        /// Same as the single-description version, but returns the first match among several
        /// descriptions.
        /// </summary>
        public List<byte> ReadBytes(List<byte> bytesToSend, List<ResponseInfo> responseInfos)
        {
            if (IsDisposed)
                return null;

            try
            {
                _communicationLock.WaitOne();
                SendBytes(bytesToSend);
                var result = ReceiveBytes(responseInfos);

                this._communicationLock.Set();
                return result;
            }
            catch (Exception ex)
            {
                this._communicationLock.Set();
            }

            return null;
        }


        /// <summary>
        /// Reads without sending, for replies that arrive in the buffer without a request; the
        /// finally block always releases the lock.
        /// </summary>
        public virtual List<byte> ReadBytes(ResponseInfo responseInfo)
        {
            if (IsDisposed)
                return null;

            try
            {
                _communicationLock.WaitOne();
                var result = ReceiveBytes(responseInfo);

                return result;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                _communicationLock.Set();
            }
            return null;
        }

        /// <summary>
        /// Pull read over several descriptions without sending; the lock is released in finally.
        /// </summary>
        public List<byte> ReadBytes(List<ResponseInfo> responseInfos)
        {
            if (IsDisposed)
                return null;

            try
            {
                _communicationLock.WaitOne();
                var result = ReceiveBytes(responseInfos);

                return result;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                _communicationLock.Set();
            }

            return null;
        }

        /// <summary>
        /// 重启通信
        /// </summary>
        public virtual void Restart()
        {
            if (!IsDisposed)
            {
                Pause();

                for (int i = 0; i < 30; i++)
                {
                    Thread.Sleep(100);
                    if (IsDisposed)
                        return;
                }

                Resume();
            }
        }

        /// <summary>
        /// An equal value is ignored; otherwise PropertyChanged is raised first, then
        /// ConnectStateChanged with the old state.
        /// </summary>
        public virtual ConnectStates ConnectState
        {
            get { return _ConnectState; }
            set
            {
                if (value != _ConnectState)
                {
                    var oldState = _ConnectState;
                    _ConnectState = value;
                    OnPropertyChanged("ConnectState");
                    OnConnectStateChanged(this._ConnectState, oldState, "");
                }
            }
        }

        public bool IsDisposed { get; set; }

        ConnectStates _ConnectState;
        public abstract void Pause();
        public abstract void Resume();
        /// <summary>
        /// Backing count for NoResponseCnt.
        /// </summary>
        int _NoReponseCnt; //多少个报文无应答

        /// <summary>
        /// 每个通信链路的错误码
        /// </summary>
        public CommErrors _commFailCode;

        public int FailCode
        {
            get
            {
                return (int)_commFailCode;
            }
        }

        /// <summary>
        /// Shared by the arrival path and all readers. Bytes are always taken from index 0, so the
        /// head is the oldest unconsumed byte.
        /// </summary>
        public ConcurrentList<byte> ReceiveBuffer { get; protected set; } = new ConcurrentList<byte>();


        public List<ResponseInfo> ResponseInfos { get; set; } = new List<ResponseInfo>();

        /// <summary>
        /// Arms the one-shot interval timer once; it does not re-arm itself.
        /// </summary>
        internal void InitTimer()
        {
            _communicationInterval.AutoReset = false;
            _communicationInterval.Enabled = true;
            _communicationInterval.Elapsed += CommunicationInterval_Elapsed;
        }


        private void CommunicationInterval_Elapsed(object sender, ElapsedEventArgs e)
        {
            _communicationLock.Set();
        }

        public string CommInfo { get; protected set; }

        internal virtual void InitErrorDic()
        {
        }

        /// <summary>
        /// Looks up another link's FailCode in this link's dictionary. Unlike the parameterless
        /// overload, the indexer throws KeyNotFoundException when a positive code has no entry.
        /// </summary>
        internal string GetErrorDes(IComm iCommuication)
        {
            if (iCommuication.FailCode > 0)
            {
                return _ErrorDic[iCommuication.FailCode];
            }

            return null;
        }

        public abstract bool RouteOK();

        /// <summary>
        /// Written by the route check; the setter is internal.
        /// </summary>
        public CommWayState State { get; internal set; }

        /// <summary>
        /// With an empty buffer it waits up to RespondTimeOut for SocketWait and returns null if
        /// nothing arrived. Taking the last byte resets SocketWait so the next call waits again.
        /// </summary>
        public virtual byte? ReceiveByte()
        {
            //缓冲为空时等待数据到达
            if (ReceiveBuffer.Count <= 0)
            {
                SocketWait.WaitOne(RespondTimeOut);
            }

            if (ReceiveBuffer.Count > 0)
            {
                if (ReceiveBuffer.Count == 1)
                {
                    SocketWait.Reset();
                }

                return ReceiveBuffer.GetAndRemoveAt(0);
            }

            return null;
        }

        public virtual int BytesToRead()
        {
            return ReceiveBuffer.Count;
        }

        /// <summary>
        /// Runs only once. Stops and detaches both timers and disposes the description in use,
        /// which ends the route-check cycle.
        /// </summary>
        public virtual void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            _communicationInterval.Enabled = false;
            _communicationInterval.Elapsed -= CommunicationInterval_Elapsed;
            CurrentResponseInfo?.Dispose();
            tm_CheckRoute.Enabled = false;
            tm_CheckRoute.Dispose();
        }

        /// <summary>
        /// Called before new data is read. Leftover bytes older than RespondTimeOut are logged and
        /// cleared, then BeginDataReceive handlers get whatever remains as BufferData.
        /// </summary>
        public virtual void OnBeginDataReceive()
        {
            List<byte> oldData;

            //清除很久之前的催收数据
            lock (ReceiveBuffer)
            {
                if ((DateTime.UtcNow - LastDataReceivedTime).TotalMilliseconds > RespondTimeOut && ReceiveBuffer.Count > 0)
                {
                    var discardBytes = ReceiveBuffer.GetAll();
                    ScadaExtersion.PrintDebugLine
                        ($"{CommInfo} 缓冲存在未处理数据 {ScadaExtersion.ByteToHexStr(discardBytes)}");
                    ReceiveBuffer.Clear();
                }
            }

            // The remaining bytes are reported but not removed from the buffer.
            oldData = ReceiveBuffer.GetAll();
            BeginDataReceive?.Invoke(this, new BeginDataReceiveEventArg
            {
                BufferData = oldData
            });
            
        }
    }

    /// <summary>
    /// 基础RPCComm，用于与本地进程、windows服务之间的通信，该通信方式不支持发送数据
    /// </summary>
    public abstract class BaseRpcComm : BaseComm
    {
        public string IPAddress { get; set; }
        /// <summary>
        /// Implemented by subclasses; the timeout defaults to 3000, matching the millisecond units
        /// used elsewhere.
        /// </summary>
        public abstract T RpcCall<T>(string methodName, object[] paras = null, int timeout = 3000);
        /// <summary>
        /// 与目标ip和端口的RPC服务通信
        /// 该通信方式不支持数据发送
        /// </summary>
        public BaseRpcComm()
        {
        }

        public int Port { get; set; }

        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        /// <summary>
        /// Reports success without sending anything.
        /// </summary>
        public override bool SendBytes(IEnumerable<byte> bytes)
        {
            return true;
        }
    }
}
