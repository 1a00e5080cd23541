/*
 * Runs the device communication service as a single shared instance. Start reads the device
 * configuration file and checks the three log tables in the alarm database. For each enabled
 * device whose type is known, it builds a machine object by reflection, then starts the HDA, web
 * hook, database sync and data transmit servers and registers an RPC API. Machines report alarms
 * and run-state changes through events: alarm rows go to Base_AlarmLog on background tasks, while
 * run-state and constant-register rows are queued in cache lists whose sync callbacks upsert them
 * in batches. Devices, machines, comm links and TCP servers live in concurrent maps keyed by id
 * and are shared through the instance. HotReload diffs a newly loaded configuration against the
 * running one and touches only the affected machines, while Stop tears everything down and drops
 * the shared instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using SCADA;
using SCADA.CommonLib;
using DataDictionary = SCADA.DataDictionary;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA.Comm;
using SCADA.Drive;

using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Plugin.Machine.HDA;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA_DAQ.Plugin.Machine.MsgRobot;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// 设备通信引擎
    /// </summary>
    [DisplayName("设备通信服务")]
    public class MachineServer : BaseService
    {
        public override Type ConfigType => null;

        public override ObservableObject ServiceConfig { get; set; }
        /// <summary>
        /// Wall-clock time at which the computer booted, set once in the constructor.
        /// </summary>
        internal DateTime ComputerStartTime { get; set; }

        [DllImport("kernel32.dll", EntryPoint = "GetTickCount64")]
        static extern long GetTickCount64();

        /// <summary>
        /// Milliseconds since boot; without kernel32 (Mono on Linux) the monotonic clock behind
        /// Stopwatch, which also counts from boot there.
        /// </summary>
        static long TickCount64()
        {
            try
            {
                return GetTickCount64();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // Converts Stopwatch ticks to milliseconds: with a frequency of 10,000,000 ticks
                // per second, a timestamp of 36,000,000,000 gives 3,600,000 ms, which is one hour.
                return Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
            }
        }
        /// <summary>
        /// 获取配置
        /// </summary>
        [Obsolete("请使用对应的方法获取资源,例如 GetDatabaseResource")]
        public DeviceCfg Config { get; private set; }

        /// <summary>
        /// 获取配置
        /// </summary>
        public DeviceCfg GetRunConfig()
        {
            // Returns the same object as the obsolete Config property. HotReload replaces that
            // object, so a reference taken earlier keeps the old configuration.
            return Config;
        }
        /// <summary>
        /// Null when AppRuntime, its RuntimeInfo or the AlarmDB itself is null.
        /// </summary>
        public SCADA.CommonLib.Data.DIL.IDB AlarmDB => AppRuntime?.RuntimeInfo?.AlarmDB;

        /// <summary>
        /// 获取在服务器上定义的数据传输任务
        /// </summary>
        public List<DataTransmitTask> GetDataTransmitTask()
        {
            return dataTransmitServer.TransmitRuningTask;
        }
        /// <summary>
        /// 获取所以数据库同步任务
        /// </summary>
        public List<DatabaseSyncTask> GetDatabaseSyncTask()
        {
            // Null until Start has created the sync server.
            return syncServer?.SyncTasks;
        }
        /// <summary>
        /// Constant register values loaded from Base_ConstReg at start. The outer key is the device
        /// id, the inner key is the register path and the value is the stored text.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> MachineConstRegBuff { get; set; }

        /// <summary>
        /// 设备所有设备线程，key：设备ID
        /// </summary>
        private ConcurrentDictionary<string, BaseDevice> devices { get; set; } = new ConcurrentDictionary<string, BaseDevice>();

        /// <summary>
        /// 设备集合
        /// </summary>
        private ConcurrentDictionary<string, BaseMachine> machines { get; set; } = new ConcurrentDictionary<string, BaseMachine>();

        /// <summary>
        /// 通信交互资源
        /// </summary>
        private ConcurrentDictionary<string, BaseComm> commResource { get; set; } = new ConcurrentDictionary<string, BaseComm>();

        /// <summary>
        /// TCP服务交互资源
        /// </summary>
        private ConcurrentDictionary<string, TcpServer> tcpServerResource { get; set; } = new ConcurrentDictionary<string, TcpServer>();

        /// <summary>
        /// 监听变量
        /// </summary>
        private Dictionary<string, RegInfo> listenRegs { get; set; } = new Dictionary<string, RegInfo>();

        /// <summary>
        /// 服务器运行时间计算,用来计算报警和停机时间的准确性
        /// </summary>
        internal readonly Stopwatch RunTimeStopWatch = new Stopwatch();

        #region >>> 构造函数、析构函数 <<<

        /// <summary>
        /// 构造函数
        /// </summary>
        private MachineServer()
        {
            this.Log = SCADA.CommonLib.LoggerHelper.Logger.CreateLogger(this.GetType());

            devices = new ConcurrentDictionary<string, BaseDevice>();
            RunTimeStopWatch.Start();
            // Boot time is now minus uptime: with an uptime of 3,600,000 ms it lies one hour
            // before construction.
            ComputerStartTime = DateTime.Now - TimeSpan.FromMilliseconds(TickCount64());
            // The newest instance becomes the shared singleton: ServiceHost builds the service
            // through this constructor, and an instance made earlier by GetInstance() (from a job
            // or the UI) would otherwise stay the one the devices and jobs talk to while the
            // host's instance runs.
            lock (syncObj)
            {
                // Create calls this constructor while already holding syncObj. Monitor locks are
                // re-entrant, so this nested lock on the same thread does not block.
                _server = this;
            }
        }

        /// <summary>
        /// Builds tableCheckRes, the set of log tables the service writes to. A table handle is
        /// created through CreateTable only for a table whose required columns all pass
        /// TableColumnsCheck. A table that fails is left out: its getter then returns null, and
        /// alarm, run-state and constant-register writes for it are skipped.
        /// </summary>
        private void DataBaseCheck()
        {
            Dictionary<string, List<string>> requireTables = new Dictionary<string, List<string>>() {
                { BASE_ALARMLOG, new List<string>(){"AlarmId_Str","AlarmCode_Str","AlarmType_Str","AlarmDesc_Str","DeviceId_Str","Variable_Str","TriggedTime_Dt","RecoverTime_Dt","Duration_Str","Duration_Int","TriggerParameter_Str","IsClosed_Bit" } }
                ,{ BASE_DEVICESTATERESUME, new List<string>(){"NodeId_Str","StateId_Str" ,"DeviceId_Str" ,"StateCode_Int" ,"StartTime_Dt","EndTime_Dt" ,"Duration_Str" , "Duration_Int","IsOpen_Bit"} }
                ,{ BASE_CONSTEREG, new List<string>(){"NodeId_Str","DeviceId_Str","Variable_Str","Path_Str","DataType_Str","Value_Str","Unit_Str","Annotation_Str" } }

            };
            foreach (var item in requireTables)
            {
                if (AlarmDB.GetTables().Where(t => t.Name == item.Key) != null)
                {
                    if (TableColumnsCheck(item.Key, item.Value))
                    {
                        tableCheckRes[item.Key] = AlarmDB.CreateTable("ID", item.Key);
                    }
                }
            }
        }


        /// <summary>
        /// Handle for Base_AlarmLog, or null when DataBaseCheck has not run or the table lacked
        /// required columns.
        /// </summary>
        public BaseTable GetAlarmLogTable
        {
            get
            {
                if (tableCheckRes.TryGetValue(BASE_ALARMLOG, out var tb))
                {
                    return tb;
                }
                return null;
            }
        }
        /// <summary>
        /// Handle for Base_DeviceStateResume, or null under the same conditions as the alarm log
        /// handle.
        /// </summary>
        public BaseTable GetDeviceStateTable
        {
            get
            {
                if (tableCheckRes.TryGetValue(BASE_DEVICESTATERESUME, out var tb))
                {
                    return tb;
                }
                return null;
            }
        }
        /// <summary>
        /// Handle for Base_ConstReg, or null under the same conditions; LoadConstRegValue and
        /// SyncConstReg depend on it.
        /// </summary>
        public BaseTable GetConstRegTable
        {
            get
            {
                if (tableCheckRes.TryGetValue(BASE_CONSTEREG, out var tb))
                {
                    return tb;
                }
                return null;
            }
        }

        /// <summary>
        /// 检查数据表中是否有必要的列
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="targetCols"></param>
        /// <returns></returns>
        private bool TableColumnsCheck(string tableName, List<string> targetCols)
        {
            // Column names are compared with the default string comparer, so a column that differs
            // only in case counts as missing.
            var currentCols = AlarmDB.GetTableColumns(tableName);

            var dic = currentCols?.ToDictionary(t => t.ColumnName);
            // Without column information the table cannot be confirmed, so it is treated as
            // failing.
            if (dic == null)
            {
                return false;
            }
            List<string> notFoundCols = new List<string>();
            foreach (var item in targetCols)
            {
                if (!dic.ContainsKey(item))
                {
                    notFoundCols.Add(item);
                }
            }
            // Every missing column is reported in one warning joined by semicolons, for example
            // AlarmCode_Str;IsClosed_Bit, and the table is then rejected.
            if (notFoundCols.Count > 0)
            {
                this.Log.Warn($"在【{tableName}】表中缺少必要的列:{String.Join(";", notFoundCols)}");
                return false;
            }
            return true;
        }

        #endregion

        #region >>> 获取实例接口 <<<

        /// <summary>
        /// 获取服务实例
        /// </summary>
        /// <returns></returns>
        public static MachineServer GetInstance()
        {
            // Returns the shared instance and builds it on first use; after Dispose has cleared
            // it, the next call builds a new one.
            return Create();
        }

        /// <summary>
        /// 获取所有设备
        /// </summary>
        /// <returns></returns>
        public List<BaseMachine> GetAllMachine()
        {
            // Sorted by the Index assigned when each machine was created: configuration order
            // after Start, renumbered order after HotReload.
            return machines.Values.OrderBy(t => t.DeviceConfig.Index).ToList();
        }
        /// <summary>
        /// 获取所有已经启用了的设备
        /// </summary>
        /// <returns></returns>
        public List<BaseDevice> GetAllDevice()
        {
            // Includes every BaseDevice registered through AddDevice, not only those owned by
            // machines. The list is a snapshot.
            return devices.Values.ToList();
        }
        /// <summary>
        /// 通过设备uid获取设备
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public BaseMachine GetMachineByUid(string uid)
        {
            // Linear search on the configuration UID, returning the first match. HotReload uses it
            // to find modified devices and barcode readers.
            return machines.Values.FirstOrDefault(t => t.DeviceConfig.UID == uid);
        }

        /// <summary>
        /// 添加一个PLC
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="machine"></param>
        private void AddMachine(string deviceID, BaseMachine machine)
        {
            // Locks the server object so that concurrent adds do not interleave the device write
            // and the duplicate check.
            lock (this)
            {
                AddDevice(deviceID, machine.BaseDevice);
                // A second machine with the same DeviceID is logged and not stored, and the first
                // machine stays in the map.
                if (machines.ContainsKey(deviceID))
                {
                    this.Log.Error($"设备服务器中已经存在设备 {deviceID}");
                    return;
                }

                machines[deviceID] = machine;
            }
        }

        /// <summary>
        /// Turns one state change into up to two rows: a closing row for the previous state and an
        /// opening row for the new one. SyncSaveMachineRunState upserts by StateId, so the closing
        /// row updates the open row that was written when that state began.
        /// </summary>
        private void Machine_DeviceRunStateChanged(object sender, DeviceRunStateChangedEventArgs e)
        {
            // With no previous state id there is no row to close, so only an opening row is
            // queued.
            if (!string.IsNullOrEmpty(e.OldStateId))
            {
                // Duration_Str uses days.hours:minutes:seconds.milliseconds. A duration of 1 day 2
                // h 3 min 4.5 s gives 01.02:03:04.500 and a Duration_Int of 93784.
                DeviceRunStateModel oldState = new DeviceRunStateModel()
                {
                    StateId = e.OldStateId,
                    StateCode = (int)e.OldRunState.Value,
                    CreateDate = e.OldStateTriggedTime,
                    DeviceId = e.DeviceId,
                    EndTime = DateTime.Now,
                    NodeId = AppRuntime.SystemConfig.ComputerTag,
                    Duration_Str = e.Duration.ToString(@"dd\.hh\:mm\:ss\.fff"),
                    Duration_Int = (int)e.Duration.TotalSeconds,
                    IsOpen = false
                };
                // Adds lock on the list itself, so events raised at the same time from different
                // machines do not interleave.
                lock (_deviceStateCache)
                {
                    _deviceStateCache.Add(oldState);
                }
            }
            if (!string.IsNullOrEmpty(e.NewStateId))
            {
                // The opening row has no end time or duration yet; UpdateRunStateDuration later
                // fills in the duration of rows that are still open.
                DeviceRunStateModel newState = new DeviceRunStateModel()
                {
                    StateId = e.NewStateId,
                    StateCode = (int)e.DeviceRunState,
                    CreateDate = e.TriggeredTime,
                    DeviceId = e.DeviceId,
                    NodeId = AppRuntime.SystemConfig.ComputerTag,
                    IsOpen = true
                };
                lock (_deviceStateCache)
                {
                    _deviceStateCache.Add(newState);
                }
            }
        }

        /// <summary>
        /// 移除PLC
        /// </summary>
        /// <param name="deviceID"></param>
        public void RemoveMachine(string deviceID)
        {
            // Only the run-state handler is detached here. ClearMachine detaches the alarm
            // handlers and then calls this method.
            machines.TryRemove(deviceID, out var machine);
            if (machine != null)
            {
                machine.DeviceRunStateChanged -= Machine_DeviceRunStateChanged;
            }
            // The device entry is removed too, so GetDevice no longer finds it.
            devices.TryRemove(deviceID, out var protocol);
        }

        public BaseMachine GetMachine(string machineId)
        {
            // A null or empty id is treated as not found and logged, instead of reaching
            // TryGetValue, which throws on a null key.
            if (!string.IsNullOrEmpty(machineId) && machines.TryGetValue(machineId, out var machine))
            {
                return machine;
            }
            this.Log.Warn($"没有找到设备:{machineId}");
            return null;
        }

        public T GetMachine<T>(string machineId) where T : BaseMachine
        {
            if (!string.IsNullOrEmpty(machineId) && machines.TryGetValue(machineId, out var machine))
            {
                // A machine of a different type yields null without a warning, while a missing id
                // is logged.
                return machine as T;
            }
            this.Log.Warn($"没有找到设备:{machineId}");
            return null;
        }


        /// <summary>
        /// 获取TCP服务
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public SCADA.Comm.TcpServer GetTcpServerResource(string serverId)
        {
            if (tcpServerResource.TryGetValue(serverId, out TcpServer server))
            {
                return server;
            }
            return null;
        }
        /// <summary>
        /// 添加tcp服务
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="tcpServer"></param>
        public void AddTcpServerResource(string serverId, TcpServer tcpServer)
        {
            if (tcpServer == null)
            {
                return;
            }
            // Only the first server added for an id is kept. A later one is ignored and is not
            // disposed here.
            if (!tcpServerResource.ContainsKey(serverId))
            {
                tcpServerResource.TryAdd(serverId, tcpServer);
            }
        }
        /// <summary>
        /// 获取通信资源
        /// </summary>
        /// <param name="commid"></param>
        /// <returns></returns>
        public T GetCommResource<T>(string commid) where T : SCADA.Comm.BaseComm

        {
            // The stored comm is cast to T, so asking for a type it does not have throws
            // InvalidCastException instead of returning null.
            if (commResource.ContainsKey(commid))
            {
                return (T)commResource[commid];
            }
            return null;
        }
        /// <summary>
        /// 添加通信资源
        /// </summary>
        /// <param name="commid"></param>
        /// <param name="comm"></param>
        /// <returns></returns>
        public void AddCommResource(string commid, BaseComm comm)
        {
            // The first registration for an id wins; a later comm with the same id is neither
            // stored nor disposed here.
            if (commResource.ContainsKey(commid)) return;
            commResource.TryAdd(commid, comm);
        }
        #endregion

        #region >>> 设备服务列表 <<<

        /// <summary>
        /// 添加一个设备协议到通讯服务器
        /// </summary>
        /// <param name="deviceID">设备标识</param>
        /// <param name="protocol">设备协议</param>
        public void AddDevice(string deviceID, BaseDevice protocol)
        {
            if (protocol == null)
                return;
            // Overwrites any entry with the same id. A null protocol is ignored.
            this.devices[deviceID] = protocol;
        }
        /// <summary>
        /// 根据deviceID获取设备通讯协议实例
        /// </summary>
        /// <param name="deviceID">设备标识</param>
        public BaseDevice GetDevice(string deviceID)
        {
            this.devices.TryGetValue(deviceID, out var device);
            return device;
        }

        /// <summary>
        /// 获取link类型的寄存器所指向的寄存器
        /// </summary>
        /// <param name="linkReg"></param>
        /// <returns></returns>
        public RegInfo GetLinkTargetReg(LinkReg linkReg)
        {
            string realMachineId = linkReg.GetRealMachineId();

            // Cache key is the resolved machine id and the variable joined by a comma, for example
            // M2,Temp.
            string key = realMachineId + "," + linkReg.Variable;
            if (string.IsNullOrEmpty(realMachineId) || string.IsNullOrEmpty(linkReg?.Variable))
            {
                return null;
            }
            // Only successful lookups are cached, so a register that cannot be found is looked up
            // again on the next call. Clear empties the cache.
            if (!listenRegs.TryGetValue(key, out RegInfo reg))
            {
                reg = GetMachine<BaseMachine>(realMachineId)?.GetListenReg(linkReg.Variable);
                if (reg != null)
                {
                    listenRegs[key] = reg;
                }
            }
            return reg;
        }

        /// <summary>
        /// 移除一个设备协议
        /// </summary>
        /// <param name="deviceID"></param>
        public void RemoveDevice(string deviceID)
        {
            this.devices.TryRemove(deviceID, out _);
        }
        #endregion

        #region  >>> 其他操作 <<<

        /// <summary>
        /// 移除所有
        /// </summary>
        private void Clear()
        {
            // Each machine is cleared on its own task and all tasks are awaited, so device
            // shutdowns overlap. ClearMachine removes entries from the concurrent dictionaries
            // while this loop runs, which they allow.
            List<Task> tasks = new List<Task>();
            foreach (var item in machines)
            {
                tasks.Add(Task.Factory.StartNew(() => ClearMachine(item.Value)));
            }
            Task.WaitAll(tasks.ToArray());
            listenRegs.Clear();
            tasks.Clear();
            // The maps are emptied only after all tasks finish, which also drops any machine whose
            // clearing threw.
            devices.Clear();
            machines.Clear();
            // Comm links and TCP servers are disposed after the machines. Each Dispose failure is
            // swallowed so the remaining ones are still released.
            foreach (var item in commResource)
            {
                try
                {
                    item.Value.Dispose();
                }
                catch (Exception)
                {
                }
               
            }
            commResource.Clear();

            foreach (var item in tcpServerResource)
            {
                try
                {
                    item.Value.Dispose();
                }
                catch (Exception)
                {
                }
            }
            tcpServerResource.Clear();
            // The state cache is dropped here, and Start creates a new one, so queued rows that
            // were not yet synced are not carried over.
            _deviceStateCache?.SyncOption?.Dispose();
            _deviceStateCache = null;

            // Sub-servers are stopped last. Start constructs new ones rather than reusing these.
            hdaServer?.Stop();
            syncServer?.Stop();
            webHookServer?.Stop();
            dataTransmitServer?.Stop();
        }

        /// <summary>
        /// Detaches all three handlers before Dispose, so the machine's teardown raises no alarm or
        /// state rows through this server, then removes it from both maps. Exceptions are swallowed
        /// so that one failing machine does not stop Clear or HotReload.
        /// </summary>
        private void ClearMachine(BaseMachine item)
        {
            try
            {
                if (item?.BaseDevice != null)
                {
                    item.BaseDevice.AlarmReset -= BaseDevice_AlarmReset;
                    item.BaseDevice.AlarmTriggered -= BaseDevice_AlarmTriggered;
                    item.DeviceRunStateChanged -= Machine_DeviceRunStateChanged;
                }
                item.Dispose();
                this.RemoveMachine(item.DeviceConfig.DeviceID);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region >>> Dispose <<<
        /// <summary>
        /// Stop calls this. It clears the shared instance, so later GetInstance calls build a new
        /// server.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Holding syncObj stops Create from handing out this instance while it is being
                // torn down.
                lock (syncObj)
                {
                    Clear();
                    _server = null;
                }
            }
        }
        #endregion

        #region >>> 启动和停止服务 <<<

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            //初始化设备配置文件路径
            string runPath = AppDomain.CurrentDomain.BaseDirectory;
            // The default configuration path is DeviceCfg.json in the application base directory.
            string deviceCfgPath = AppDomain.CurrentDomain.BaseDirectory + "DeviceCfg.json";
            // A configured DeviceCfgFile may be relative; Path.GetFullPath resolves it against the
            // current directory.
            if (!string.IsNullOrEmpty(AppRuntime.SystemConfig.DeviceCfgFile))
            {
                runPath = Path.GetFullPath(AppRuntime.SystemConfig.DeviceCfgFile);
            }
            else
            {
                runPath = deviceCfgPath;
            }
            // If the configured file is missing, Start falls back to the default path instead of
            // failing, whereas HotReload stops.
            if (!File.Exists(runPath))
            {
                this.Log.Warn($"没有找到设备配置文件:{runPath},将使用默认配置文件:{deviceCfgPath}");
                runPath = deviceCfgPath;
            }
            DeviceHelper.Create(AppRuntime);

            //加载设备配置文件
            this.Config = new DeviceCfg();
            this.Config.Load(runPath);

            // Table checks run before constant values are loaded and before any machine exists,
            // because LoadConstRegValue and every log write look up tableCheckRes.
            DataBaseCheck();
            LoadConstRegValue();

            var deviceConfigs = Config.GetAllDevcieConfig();
            this.Log.Info($"设备配置已加载,配置文件是:{runPath}");

            // Disabled devices get no machine at all.
            var enableDevices = deviceConfigs.Where(t => t.IsEnable == true).ToList();

            // Machine types are keyed by full type name, so a configured DeviceType must be the
            // namespace-qualified name. ToDictionary throws if two discovered types share a full
            // name.
            Dictionary<string, Type> deviceTypes = DeviceHelper.GetMachines<BaseMachine>().ToDictionary(t => t.FullName, t => t);

            _deviceStateCache = new CacheList<DeviceRunStateModel>();
            _regInfoCache = new CacheList<ConstRegCacheItem>()
            {
                Key = "常量寄存器缓存",
                SyncOption = new CacheSyncOption<ConstRegCacheItem>()
                {
                    MaxCount = 20000,
                    ProcessSize = 10000,
                    Sync = SyncConstReg,
                    CheckIntertrval = 1000
                }
            };
            // isStarting stays true while machines are built and until old open state rows are
            // closed below. During that window both sync callbacks return false without writing,
            // so rows queued by the new machines are not written before the bulk close.
            this.isStarting = true;
            _deviceStateCache.SyncOption = new CacheSyncOption<DeviceRunStateModel>()
            {
                Sync = SyncSaveMachineRunState,
                CheckIntertrval = 2000,
            };
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Indexes start at 1 and advance only for devices whose type was found.
            int deviceIndex = 1;

            foreach (var item in enableDevices)
            {
                if (deviceTypes.TryGetValue(item.DeviceType, out var machineType))
                {
                    CreateMachine(machineType, deviceIndex, item);
                    deviceIndex++;
                    this.Log.Info($"devcie create success，{item.DeviceID}");

                }
                else
                {
                    this.Log.Warn($"devcie create faile,{item.DeviceID}, no exists device type [{item.DeviceType}]");
                }
            }
            // Each sub-server gets a back reference to this server and its part of the loaded
            // configuration before it starts. HDA and database sync each receive their own
            // dictionary of database settings keyed by resource Id, and ToDictionary throws on a
            // repeated Id.
            hdaServer = new HDAServer()
            {
                MachineServer = this,
                DataBaseResources = Config.DataBaseResources.ToDictionary(t => t.Id, t => t.DataBaseConfig),
                HDATaskConfig = Config.HDATasks,
            };
            hdaServer.Start();
            webHookServer = new WebHookServer();
            webHookServer.MachineServer = this;
            webHookServer.WebHookTaskConfig = Config.WebHookTasks;
            webHookServer.Start();
            syncServer = new DatabaseSyncServer();
            syncServer.MachineServer = this;
            syncServer.DataBaseResources = Config.DataBaseResources.ToDictionary(t => t.Id, t => t.DataBaseConfig);
            syncServer.SyncConfig = Config.DatabseSyncTasks;
            syncServer.Start();

            dataTransmitServer = new DataTransmitServer();
            dataTransmitServer.MachineServer = this;
            dataTransmitServer.TransmitItemConfigs = Config.DataTransmitItems;
            dataTransmitServer.Start();
            // Any row still marked open in the table comes from an earlier run, because new rows
            // are held back by isStarting. These rows are closed with the current time and a
            // remark.
            if (tableCheckRes.TryGetValue(BASE_DEVICESTATERESUME, out var table))
            {
                table.Update("IsOpen_Bit=1", new UpdateItem("IsOpen_Bit", false), new UpdateItem("EndTime_Dt", DateTime.Now), new UpdateItem("Remark_Str", "重启关闭"));
            }
            this.isStarting = false;
            // The RPC API is registered last, after the machines and sub-servers exist. Restart
            // and Stop unregister it.
            MachineServerApi = new MachineServerApi(this, this.Log);
            RpcService.GetInstance().Regiseter(MachineServerApi);
            return base.Start();
        }
        /// <summary>
        /// Applies a changed configuration file without a full restart. Removed devices and barcode
        /// readers are cleared first, and surviving machines are renumbered. New ones are created
        /// after them, and each modified device is either rebuilt or updated in place. Sub-servers
        /// are not restarted, and unlike Start, a missing file aborts the reload.
        /// </summary>
        public void HotReload()
        {
            //初始化设备配置文件路径
            string runPath = AppDomain.CurrentDomain.BaseDirectory;
            string deviceCfgPath = AppDomain.CurrentDomain.BaseDirectory + "DeviceCfg.json";
            if (!string.IsNullOrEmpty(AppRuntime.SystemConfig.DeviceCfgFile))
            {
                runPath = Path.GetFullPath(AppRuntime.SystemConfig.DeviceCfgFile);
            }
            else
            {
                runPath = deviceCfgPath;
            }
            if (!File.Exists(runPath))
            {
                this.Log.Warn($"没有找到设备配置文件:{runPath}");
                return;
            }
            DeviceHelper.Create(AppRuntime);

            //加载设备配置文件
            DeviceCfg newDeviceCfg = new DeviceCfg();
            newDeviceCfg.Load(runPath);

            // The diff is taken against the running configuration before it is replaced.
            var diff = this.Config.Compare(newDeviceCfg);
            // Machines read their settings from Config when they are built, so the new
            // configuration is in place before any machine is created.
            this.Config = newDeviceCfg;

            //处理要删除的设备
            foreach (var delItem in diff.DeviceDiff.DelItems.Concat<BaseDeviceConfig>(diff.BarcodeReaderDiff.DelItems))
            {
                // Deleted items are looked up by DeviceID among the running machines.
                var machine = GetMachine(delItem.DeviceID);
                ClearMachine(machine);
            }
            // A barcode reader counts as modified only when its link changed; it is built again on the new link.
            foreach (var modifyItem in diff.BarcodeReaderDiff.ModifyItems)
            {
                ClearMachine(GetMachineByUid(modifyItem.UID));
            }

            int deviceIndex = 1;
            Dictionary<string, Type> deviceTypes = DeviceHelper.GetMachines<BaseMachine>().ToDictionary(t => t.FullName, t => t);

            // Surviving machines are renumbered from 1 in the map's enumeration order, which
            // ConcurrentDictionary does not tie to configuration order. With three machines left
            // they get 1, 2 and 3, and two new devices then get 4 and 5.
            foreach (var item in machines)
            {
                item.Value.DeviceConfig.Index = deviceIndex;
                deviceIndex++;
            }
            // Modified barcode readers were cleared above and are built again here from their new
            // settings, after the new devices and readers.
            foreach (var newItem in diff.DeviceDiff.NewItems.Concat<BaseDeviceConfig>(diff.BarcodeReaderDiff.NewItems).Concat(diff.BarcodeReaderDiff.ModifyItems))
            {
                // An unknown type is logged and skipped by CreateMachine, as in Start.
                deviceTypes.TryGetValue(newItem.DeviceType, out var machineType);
                CreateMachine(machineType, deviceIndex, newItem);
                deviceIndex++;
            }
            foreach (var modifyItem in diff.DeviceDiff.ModifyItems)
            {
                var machine = GetMachineByUid(modifyItem.UID);
                // A device moved to another link or address is built again on it; the machine's
                // HotReload only updates the settings of a device that keeps its link.
                if (machine != null && (machine.DeviceConfig.CommWay != modifyItem.CommWay || machine.DeviceConfig.DeviceAddress != modifyItem.DeviceAddress
                    || JsonHelper.JsonSerialize(machine.DeviceConfig.ComInfo) != JsonHelper.JsonSerialize(modifyItem.ComInfo)))
                {
                    ClearMachine(machine);
                    // The rebuilt machine keeps the old machine's type and Index but takes the
                    // modified settings.
                    CreateMachine(machine.GetType(), machine.DeviceConfig.Index, modifyItem);
                    continue;
                }
                // Modified devices are matched by UID rather than DeviceID; a modified device with
                // no running machine (its creation failed) is skipped.
                machine?.HotReload(modifyItem);
            }

            OnStarted();
        }

        /// <summary>
        /// 加载常量值
        /// </summary>
        private void LoadConstRegValue()
        {
            // Runs only when Base_ConstReg passed the column check; otherwise the buffer keeps its
            // previous contents, which are null on a first start.
            if (tableCheckRes.TryGetValue(BASE_CONSTEREG, out var table))
            {
                // Rows are grouped by DeviceId and then by Path, and the first value for each path
                // wins. If device M1 has two rows for path M1.Speed holding 5 and 7, whichever the
                // query returned first is kept.
                MachineConstRegBuff = table.GetData<ConstRegValueItem>().ToLookup(t => t.DeviceId)
                    .ToDictionary(t => t.Key, t => t.ToLookup(p => p.Path).ToDictionary(m => m.Key, m => m.First().Value));
            }
        }

        /// <summary>
        /// Never returns null. A device with stored values gets the buffered inner dictionary
        /// itself, while an unknown device or an unloaded buffer gets a new empty one.
        /// </summary>
        public Dictionary<string, string> GetMachineConstRegs(string machineId)
        {
            if (MachineConstRegBuff == null)
            {
                return new Dictionary<string, string>();
            }
            if (MachineConstRegBuff.TryGetValue(machineId, out var dic))
            {
                return dic;
            }
            return new Dictionary<string, string>();
        }
        /// <summary>
        /// 根据设备类型加载设备
        /// </summary>
        private void CreateMachine(Type MachineType, int deviceIndex, BaseDeviceConfig item)
        {
            string deviceType = item.DeviceType;
            if (MachineType != null)
            {
                try
                {
                    BaseMachine machine = null;
                    // Picks the constructor by parameter count. A two-parameter constructor
                    // receives this server and the config UID, and a one-parameter constructor
                    // receives the UID alone; the two-parameter form wins when both exist. Only
                    // the count is checked, so if the arguments do not fit, Activator throws and
                    // the catch below logs it.
                    var constructorInfos = MachineType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                    if (constructorInfos.Any(t => t.GetParameters().Length == 2))
                    {
                        machine = (BaseMachine)Activator.CreateInstance(MachineType, this, item.UID);
                    }
                    else if (constructorInfos.Any(t => t.GetParameters().Length == 1))
                    {
                        machine = (BaseMachine)Activator.CreateInstance(MachineType, item.UID);
                    }

                    if (machine != null)
                    {
                        // Index is assigned after construction, so the machine's constructor
                        // cannot rely on it.
                        machine.DeviceConfig.Index = deviceIndex;
                        if (machine.BaseDevice != null)
                        {
                            // Handlers are attached before the machine joins the maps and before
                            // the alarm replay below.
                            machine.BaseDevice.AlarmTriggered += BaseDevice_AlarmTriggered;
                            machine.BaseDevice.AlarmReset += BaseDevice_AlarmReset;
                            // alarms raised while the machine was built, before these handlers were attached
                            foreach (var alarm in machine.BaseDevice.GetAlarms())
                            {
                                BaseDevice_AlarmTriggered(machine.BaseDevice, new AlarmTriggedEventArgs() { Alarm = alarm });
                            }
                        }
                        machine.DeviceRunStateChanged += Machine_DeviceRunStateChanged;
                        AddMachine(item.DeviceID, machine);
                    }
                    else
                    {
                        this.Log.Error($"{MachineType.FullName} 上不存在,一个参数或两个参数的构造函数,设备ID:{item.DeviceID}");
                    }
                }
                catch (Exception exp)
                {
                    this.Log.Error(exp);
                }
            }
            else
            {
                this.Log.Warn($"设备加载失败,没有找到类型为 {deviceType} 的设备,设备ID:{item.DeviceID}");
            }
        }

        /// <summary>
        /// Runs on a background task, so the device raising the event does not wait for the
        /// database. The log row is matched by AlarmId_Str and receives the recovery time, duration
        /// and closed flag.
        /// </summary>
        private void BaseDevice_AlarmReset(object sender, AlarmTriggedEventArgs e)
        {
            var task = Task.Run(() =>
            {
                var alarm = e.Alarm;

                //恢复报警
                if (tableCheckRes.TryGetValue(BASE_ALARMLOG, out var table))
                {
                    // Single quotes in the id are doubled because the id is placed inside a quoted
                    // filter: an id O'1 becomes O''1.
                    string alarmId = $"{alarm.Id}".Replace("'", "''");
                    AlarmDB.Update(BASE_ALARMLOG, $"AlarmId_Str='{alarmId}'", new UpdateItem("RecoverTime_Dt", alarm.RecoverTime), new UpdateItem("Duration_Str", alarm.Duration.ToString(@"dd\.hh\:mm\:ss\.fff")), new UpdateItem("Duration_Int", (int)alarm.Duration.TotalSeconds), new UpdateItem("IsClosed_Bit", alarm.IsClosed));
                }
            });
        }

        /// <summary>
        /// 触发报警
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseDevice_AlarmTriggered(object sender, AlarmTriggedEventArgs e)
        {
            // The insert runs on a background task, so both the replay in CreateMachine and live
            // events return at once. Rows may therefore reach the table in a different order from
            // the triggers.
            var task = Task.Run(() =>
            {
                var alarm = e.Alarm;

                RegInfo reg = null;
                // Device id and variable are filled only for alarms tagged with a RegInfo; other
                // alarms are logged with null in those columns.
                if (alarm is Alarm<RegInfo> regAlarm)
                {
                    reg = regAlarm.Tag;
                }

                if (tableCheckRes.TryGetValue(BASE_ALARMLOG, out var table))
                {
                    AlarmDB?.Insert(BASE_ALARMLOG,
                        new UpdateItem("AlarmId_Str", alarm.Id),
                        new UpdateItem("AlarmCode_Str", alarm.AlarmCode),
                        new UpdateItem("AlarmType_Str", alarm.AlarmType),
                        new UpdateItem("AlarmDesc_Str", alarm.Desc),
                        new UpdateItem("DeviceId_Str", reg?.Protocol?.DeviceID),
                        new UpdateItem("Variable_Str", reg?.Comment.Variable),
                        new UpdateItem("TriggedTime_Dt", alarm.TriggedTime),
                        new UpdateItem("IsClosed_Bit", alarm.IsClosed)
                        );
                }
            });
        }

        private bool SyncSaveMachineRunState(IEnumerable<DeviceRunStateModel> machineRunstate)
        {
            if (this.isStarting)
            {
                return false;
            }
            if (tableCheckRes.TryGetValue(BASE_DEVICESTATERESUME, out var table))
            {
                // Grouping by StateId and taking the last keeps only the newest record per state.
                // A state shorter than 3 seconds is dropped when its open row is in the same
                // batch (never written); a short closing row whose open row went out in an earlier
                // batch is written, so that row does not stay open.
                var datas = machineRunstate.ToLookup(t => t.StateId).Where(t => t.Last().IsOpen || t.Last().Duration_Int >= 3 || !t.Any(p => p.IsOpen)).Select(t => t.Last()).ToList();
                // Upsert keyed by StateId. If a batch holds state S1 opened and then closed after
                // 5 s, only the closing row is written; if S1 closed after 2 s in the same batch,
                // nothing is written for it. Only the listed columns are written.
                return AlarmDB.BatchUpdateOrInsert(datas, t => new
                {
                    t.StateId,
                }, null, t => new
                {
                    t.NodeId,
                    t.StateCode,
                    t.DeviceId,
                    t.CreateDate,
                    t.EndTime,
                    t.Duration_Str,
                    t.Duration_Int,
                    t.IsOpen
                });
            }
            return true;
        }

        /// <summary>
        /// The value is only queued; SyncConstReg upserts it later. The cache exists only after
        /// Start, and locking a null reference throws ArgumentNullException, so this must not be
        /// called before Start.
        /// </summary>
        public void AddConstRegValue(RegInfo reg, string value)
        {
            lock (_regInfoCache)
            {
                _regInfoCache.Add(new ConstRegCacheItem()
                {
                    RegInfo = reg,
                    Value = value,
                    CreateDate = reg.LastUpdateTime
                }
                );
            }
        }

        private bool SyncConstReg(IEnumerable<ConstRegCacheItem> enumerable)
        {
            if (this.isStarting)
            {
                return false;
            }
            if (tableCheckRes.TryGetValue(BASE_CONSTEREG, out var table))
            {
                // Each queued value becomes a row whose Path is DeviceID.Variable: device M1 and
                // variable Speed give M1.Speed, the same key LoadConstRegValue reads back on the
                // next start.
                var datas = enumerable.Select(t => new ConstRegValueItem()
                {
                    NodeId = "",
                    DeviceId = t.RegInfo.Protocol.DeviceID,
                    Variable = t.RegInfo.Comment.Variable,
                    Path = t.RegInfo.Protocol.DeviceID + "." + t.RegInfo.Comment.Variable,
                    DataType = $"{GetRealRegViewType(t.RegInfo)}",
                    Value = t.Value,
                    Unit = t.RegInfo.Comment.Unit,
                    Annotation = t.RegInfo.Comment.Annotation,
                    ModifyTime = t.CreateDate
                }).ToList();


                // Only the last queued value per path survives, so several changes to one register
                // within a batch produce a single upsert.
                datas = datas.ToLookup(t => t.Path).Select(t => t.LastOrDefault()).ToList();
                // Rows are upserted into Base_ConstReg by Path, so an existing path gets its value
                // and metadata updated.
                return AlarmDB.BatchUpdateOrInsert(datas, t => new
                {
                    t.Path
                }, BASE_CONSTEREG, t => new
                {
                    t.NodeId,
                    t.DeviceId,
                    t.Variable,
                    t.Path,
                    t.DataType,
                    t.Value,
                    t.ModifyTime,
                    t.Unit,
                    t.Annotation,
                });
            }
            return true;
        }
        /// <summary>
        /// 获取寄存器实际的类型，当显示类型为Auto时，返回正确的类型
        /// </summary>
        /// <param name="reg"></param>
        /// <returns></returns>
        private RegViewType GetRealRegViewType(RegInfo reg)
        {
            // Auto has no fixed type, so the stored DataType falls back to String.
            if (reg.Comment.ViewType == RegViewType.Auto)
            {
                return RegViewType.String;
            }
            return reg.Comment.ViewType;
        }
        /// <summary>
        /// 更新运行状态的时长
        /// </summary>
        public bool UpdateRunStateDuration()
        {
            // Recomputes the running time of every state row that is still open, from its
            // CreateDate to now, and writes back only the two duration columns by StateId.
            if (tableCheckRes.TryGetValue(BASE_DEVICESTATERESUME, out var table))
            {
                var models = table.GetData<DeviceRunStateModel>(t => t.IsOpen, null);
                if (models == null)
                {
                    return true;
                }
                DateTime now = DateTime.Now;
                foreach (var item in models)
                {
                    var duration = now - item.CreateDate;
                    // TimeSpan.ToString() uses the constant format, so 1 h 2 min 3 s prints as
                    // 01:02:03, with a day part only when there is one. This differs from the
                    // dd-based format used when a state closes.
                    item.Duration_Str = duration.ToString();
                    item.Duration_Int = (int)duration.TotalSeconds;
                }

                return AlarmDB.BatchUpdateOrInsert(models, t => new
                {
                    t.StateId,
                }, null, t => new
                {
                    t.Duration_Str,
                    t.Duration_Int,
                });
            }
            return true;
        }

        /// <summary>
        /// 重启服务
        /// </summary>
        /// <returns></returns>
        public override bool Restart()
        {
            // The RPC API is unregistered before teardown, and Start registers a freshly built
            // one. Clear is used rather than Dispose, so the shared instance stays this one.
            RpcService.GetInstance().UnRegister(MachineServerApi);
            this.Clear();
            Start();
            return true;
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            // Dispose clears machines, resources and sub-servers and drops the shared instance
            // before the caches are disposed.
            Dispose();
            _deviceStateCache?.Dispose();
            _regInfoCache?.Dispose();
            hdaServer?.Stop();
            webHookServer?.Stop();
            RpcService.GetInstance().UnRegister(MachineServerApi);
            return base.Stop();
        }
        /// <summary>
        /// 获取数据库资源配置
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public DataBaseConfig GetDataBaseResource(string resourceName)
        {
            // Config is only set by Start and HotReload, so this and the accessors below need
            // Start to have run.
            return Config.GetDataBaseResource(resourceName);
        }
        /// <summary>
        /// 获取报警代码集合
        /// </summary>
        /// <param name="alarmType"></param>
        /// <returns></returns>
        public List<AlarmCodeModel> GetAlarmCodes(string alarmType)
        {
            return Config.GetAlarmCodes(alarmType);
        }

        public List<DataDictionary.DictionaryItem> GetDictionary(string dictionaryName)
        {
            return Config.GetDictionary(dictionaryName);
        }

        /// <summary>
        /// 获取消息机器人配置
        /// </summary>
        /// <param name="robotName"></param>
        /// <returns></returns>
        public RobotConfig GetMsgRobot(string robotName)
        {
            return this.Config.GetMsgRobot(robotName);
        }

        public List<RobotConfig> GetAllMsgRobots()
        {
            return this.Config.GetAllMsgRobots();
        }
        


        /// <summary>
        /// 获取一个账户配置
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public BaseAccount GetAccount(string name)
        {
            return Config.GetAccount(name);
        }
        /// <summary>
        /// 获取全部账户信息
        /// </summary>
        /// <returns></returns>
        public List<BaseAccount> GetAllAccounts()
        {
            return Config.GetAllAccounts();
        }



        internal MiniBoardConfig GetMiniBoard(string boardId)
        {
            return this.Config.GetMiniBoard(boardId);
        }
        public bool SaveConfig(out string msg)
        {
            // Saves the configuration object that is currently running, including one swapped in
            // by HotReload.
            return this.Config.Save(out msg);
        }
        public bool SaveConfig(string filePath, out string msg)
        {
            return this.Config.Save(filePath, out msg);
        }

        #endregion >>> 启动和停止服务 <<<

        #region >>> 静态对象 <<<

        /// <summary>
        /// 引擎实例
        /// </summary>
        private static MachineServer _server;
        private DeviceCfg _runConfig;
        private HDAServer hdaServer;
        private WebHookServer webHookServer;
        DatabaseSyncServer syncServer;
        DataTransmitServer dataTransmitServer;
        /// <summary>
        /// Guards _server in Create, in the constructor and in Dispose.
        /// </summary>
        private static readonly object syncObj = new object(); //同步锁
        private CacheList<DeviceRunStateModel> _deviceStateCache;
        private CacheList<ConstRegCacheItem> _regInfoCache;
        /// <summary>
        /// Table handles for the log tables that passed DataBaseCheck, keyed by table name.
        /// </summary>
        private Dictionary<string, BaseTable> tableCheckRes = new Dictionary<string, BaseTable>();
        private const string BASE_ALARMLOG = "Base_AlarmLog";
        private const string BASE_DEVICESTATERESUME = "Base_DeviceStateResume";
        private const string BASE_CONSTEREG = "Base_ConstReg";
        private bool isStarting;
        /// <summary>
        /// 生成一个机器引擎实例
        /// </summary>
        /// <returns></returns>
        public static MachineServer Create()
        {
            // The null check and the assignment happen under syncObj, so two callers cannot both
            // build an instance.
            lock (syncObj)
            {
                if (_server is null)
                {
                    _server = new MachineServer();
                }
            }
            return _server;
        }
        /// <summary>
        /// Replaced by each Start; Restart and Stop unregister the current one.
        /// </summary>
        public MachineServerApi MachineServerApi { get; private set; }
        #endregion 静态对象
    }

}
