/*
 * Exposes the machine server's live state to a web and RPC layer: page-definition methods build
 * grid layouts, and paired query methods fill those grids from the server's current machines,
 * data-transmit tasks, database-sync tasks and table-backed logs. The grid layout comes from
 * CommonQueryPage.CreatePage, and the rows come from the matching query method, which uses the
 * same property names. Register reads, writes and alarm lookups first resolve the device through
 * CheckDevice or CheckReg, then pass each RegInfo through RegToSend so callers get plain anonymous
 * objects. Every call reads the server's collections again; the only mutable state kept here is
 * the timestamp that throttles run-state duration refreshes. Mini-board access compares a
 * caller-supplied hash against the MD5 of the board's configured password.
 */
using Newtonsoft.Json;
using SCADA;
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Runtime;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Helper.WebHelper;
using SCADA.Comm;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using SCADA_DAQ.Plugin.Machine.Device;
using SCADA_DAQ.Plugin.Machine.DTO;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.ConstReg;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using SCADA_DAQ.Plugin.Machine.DeviceStateResume;
using SCADA_DAQ.Plugin.Machine.HDA;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// Adapter between MachineServer and the request layer. It owns no devices; apart from the
    /// run-state refresh timestamp, every value it returns is taken from the server at the time of
    /// the call.
    /// </summary>
    public class MachineServerApi
    {
        /// <summary>
        /// Copied once from the server in the constructor. GetMachineServerInfo measures computer
        /// uptime from this value against DateTime.Now.
        /// </summary>
        private DateTime ComputerStartTime { get; set; }

        private MachineServer MachineServer { get; set; }

        private RuntimeInfo RuntimeInfo => MachineServer.AppRuntime.RuntimeInfo;

        // Read from the server on each call, so machines added or removed by HotReload are seen.
        private Dictionary<string, BaseDevice> devices => MachineServer.GetAllDevice().ToDictionary(t => t.DeviceID);

        /// <summary>
        /// Keyed by DeviceConfig.DeviceID and rebuilt on every access, like devices. CheckDevice
        /// and CheckReg read it more than once, so each read builds a new dictionary. ToDictionary
        /// throws if two machines share a DeviceID.
        /// </summary>
        private Dictionary<string, BaseMachine> machines => MachineServer.GetAllMachine().ToDictionary(t => t.DeviceConfig.DeviceID);

        /// <summary>
        /// Used for the write and SetBit log lines; ResetBit logs through MachineServer.Log
        /// instead.
        /// </summary>
        private log4net.ILog Log { get; set; }

        /// <summary>
        /// Takes the server's start time and a reference to its stopwatch, so MachineRunTime
        /// follows the server's own timing and is not measured from when this object was created.
        /// </summary>
        public MachineServerApi(MachineServer server, log4net.ILog log)
        {
            this.MachineServer = server;
            ComputerStartTime = server.ComputerStartTime;
            RunTimeStopWatch = server.RunTimeStopWatch;
            Log = log;
        }

        /// <summary>
        /// Both durations are cut to whole seconds by casting TotalSeconds to int before
        /// TimeSpan.FromSeconds. For example, 3725.9 s becomes 3725 s, which is reported as
        /// 01:02:05.
        /// </summary>
        public object GetMachineServerInfo()
        {
            return new
            {
                StartTime = ComputerStartTime,
                ComputerRunTime = TimeSpan.FromSeconds(
                    (int)(DateTime.Now - ComputerStartTime).TotalSeconds),
                MachineRunTime = TimeSpan.FromSeconds((int)RunTimeStopWatch.Elapsed.TotalSeconds)
            };
        }

        /// <summary>
        /// Builds one dashboard payload with four parts: per-machine details, device counts by
        /// runtime type, counts by connection state, and counts by communication class.
        /// </summary>
        public object DeviceCounter()
        {
            // Machines with no BaseDevice are dropped first, so the later direct uses of
            // BaseDevice (GetAlarms and the cast of RunState) see a device. PackageCount falls
            // back to 1 when the device is not a BaseProtocol, and the list is sorted by
            // DeviceConfig.Index.
            var devices = MachineServer.GetAllMachine().Where(t => t.BaseDevice != null).Select(t => new
            {
                Index = t.DeviceConfig.Index,
                GroupName = t.DeviceConfig.GroupName,
                DeviceAddress = t.DeviceConfig.DeviceAddress,
                Desc = t.DeviceConfig.Desc,
                DeviceID = t.DeviceConfig.DeviceID,
                TagCount = t.ListenReg?.Count ?? 0,
                TargetDevice = t.BaseDevice?.TargetDevice,
                ConnectState = t.ConnectState,
                CommWay = t.BaseDevice?.Comm?.GetType().Name,
                CommParameter = t.BaseDevice?.Comm?.CommInfo,
                MachineType = t.BaseDevice?.GetType().Name,
                DeviceRunState = (int)t.BaseDevice?.RunState,
                ProtocolDesc = t.BaseDevice?.ProtocolDesc,
                CommState = t.BaseDevice?.Comm?.State,
                CommCount = new
                {
                    RxPackageCount = t.BaseDevice?.Comm?.RxPackageCount ?? 0,
                    TxPackageCount = t.BaseDevice?.Comm?.TxPackageCount ?? 0,
                    RxCount = t.BaseDevice?.Comm?.RxCount ?? 0,
                    TxCount = t.BaseDevice?.Comm?.TxCount ?? 0,
                    CommInfo = t.BaseDevice?.Comm?.CommInfo,
                    DrvType = t.BaseDevice?.Comm?.CommType,
                    CommDesc = t.BaseDevice?.Comm?.GetType().Name,
                    CommState = t.BaseDevice?.Comm?.State
                },
                PackageCount = (t.BaseDevice as BaseProtocol)?.PackageCount ?? 1,
                PollRate = t.BaseDevice?.PollRate,
                ScanPeriod = t.BaseDevice?.ScanPeriod,
                LastValueChangeTime = t.BaseDevice?.LastValueChangeTime,
                Simulated = t.BaseDevice?.Simulated,
                IsAlarmed = t.BaseDevice?.IsAlarmed,
                Alarms = t.BaseDevice.GetAlarms().Select(a => a.ToString()).ToList()
            }).OrderBy(t => t.Index).ToList();

            // Counts all devices from GetAllDevice, not the filtered machines, grouped by the
            // short runtime type name. For example, three devices of one protocol class give a
            // single entry with Total 3.
            var machinGroup = this.MachineServer.GetAllDevice().ToLookup(t => t.GetType().Name).Select(d => new
            {
                Key = d.Key,
                Total = d.Count()
            }).ToList();

            // Starts from every name of the ConnectStates enum so that a state with no devices
            // still appears with Total 0. GroupJoin matches each name to the lookup keyed by
            // ConnectState.ToString(); lookup keys are unique, so tmp holds either no grouping or
            // exactly one, and that grouping's Count is the total.
            var runstateGroup =
                Enum.GetNames(typeof(ConnectStates)).GroupJoin(
                    this.MachineServer.GetAllDevice().ToLookup(t => t.ConnectState.ToString()),
                    t => t, d => d.Key, (t, tmp) => new
                    {
                        Key = t,
                        Total =
                            tmp.Count() == 0
                                ? 0
                                : tmp.ElementAt(0).Count()
                    }).ToList();

            // Devices whose Comm is null land under a null key, so they are counted together as
            // one group instead of being dropped.
            var commways = this.MachineServer.GetAllDevice().ToLookup(t => t.Comm?.GetType().Name).Select(d => new
            {
                Key = d.Key,
                Total = d.Count()
            }).ToList();

            var result = new
            {
                Devices = devices,
                MachineGroups = machinGroup,
                RunStateGroup = runstateGroup,
                ComWayGroup = commways
            };

            return result;
        }

        #region 机器运行信息

        /// <summary>
        /// CreatePage produces a default column set, which is cleared and replaced with the
        /// explicit list below. Each Property must match a member name of MachineRunInfo, because
        /// GetMachineRunInfo supplies the rows.
        /// </summary>
        public CommonQueryPage GetMachineQueryPage()
        {
            var result = CommonQueryPage.CreatePage<MachineQuery, MachineQuery>();
            result.MainTableColumns.Clear();

            result.MainTableColumns.Add(new VxeGridColumn
            {
                DisplayName = "分组",
                MinWidth = 60,
                Property = "GroupName"
            });

            result.MainTableColumns.Add(new VxeGridColumn
            {
                DisplayName = "设备ID",
                MinWidth = 60,
                Property = "DeviceID"
            });

            result.MainTableColumns.Add(new VxeGridColumn
            {
                DisplayName = "设备类型",
                MinWidth = 120,
                Property = "MachineType"
            });

            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "通信协议",
                MinWidth = 120,
                Property = "TargetDevice"
            });

            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "地址/站号",
                MinWidth = 80,
                Property = "DeviceAddress"
            });

            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "设备描述",
                MinWidth = 120,
                Property = "Desc"
            });

            // Filled from the device's Sys_LastScanSuccessTime system register, not from a device
            // property.
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "成功扫描时间",
                MinWidth = 140,
                Property = "LastScanSuccessTime"
            });

            result.MainTableColumns.Add(new VxeGridColumn
            {
                DisplayName = "包数",
                MinWidth = 60,
                Property = "PackageCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "点数",
                MinWidth = 60,
                Property = "TagCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "周期(ms)",
                MinWidth = 60,
                Property = "PollRate"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "耗时(ms)",
                MinWidth = 60,
                Property = "ScanPeriod"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "通信方式",
                MinWidth = 80,
                Property = "CommWay"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "通信参数",
                MinWidth = 100,
                Property = "CommParameter"
            });

            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "连接",
                MinWidth = 60,
                Property = "ConnectState"
            });

            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "运行",
                MinWidth = 60,
                Property = "DeviceRunState"
            });

            // With auto refresh on, the front end calls GetMachineRunInfo again at intervals, so
            // every refresh rebuilds the rows from the live machines.
            result.PageConfig.PageTitle = "设备运行状态";
            result.PageConfig.EnableAutoRefresh = true;
            return result;
        }

        /// <summary>
        /// Each non-empty text criterion narrows the set with string.Contains, which is ordinal and
        /// case-sensitive. The "== true" form makes a machine whose field is null fail that filter
        /// instead of throwing. Null or empty criteria, and unset nullable enums, leave the set
        /// unchanged. For example, GroupName "Line" keeps groups "Line1" and "Line2" but drops
        /// "line3".
        /// </summary>
        public IEnumerable<MachineRunInfo> GetMachineRunInfo(MachineQuery machineQuery)
        {
            var machines = MachineServer.GetAllMachine().Where(t => t.BaseDevice != null);
            if (!string.IsNullOrEmpty(machineQuery.GroupName))
            {
                // ToList fixes the filtered set here, so each later filter runs over the list
                // instead of re-running the earlier predicates.
                machines = machines.Where(t => t.DeviceConfig.GroupName?.Contains(machineQuery.GroupName) == true).ToList();
            }
            if (!string.IsNullOrEmpty(machineQuery.DeviceId))
            {
                machines = machines.Where(t => t.DeviceConfig.DeviceID?.Contains(machineQuery.DeviceId) == true)
                    .ToList();
            }
            if (!string.IsNullOrEmpty(machineQuery.DeviceDesc))
            {
                // Desc is turned into text with ToString before matching, so the match is done on
                // its string form.
                machines = machines.Where(t =>
                        t.DeviceConfig.Desc?.ToString().Contains(machineQuery.DeviceDesc) == true)
                    .ToList();
            }
            if (!string.IsNullOrEmpty(machineQuery.Commway))
            {
                // The match is against the full type name of the Comm object, namespace included,
                // not against the display name shown in the CommWay column.
                machines = machines.Where(t => t.BaseDevice.Comm?.GetType().FullName.Contains(machineQuery.Commway) == true)
                    .ToList();
            }
            if (!string.IsNullOrEmpty(machineQuery.CommPara))
            {
                machines = machines.Where(t =>
                        t.BaseDevice.Comm?.CommInfo.ToString().Contains(machineQuery.CommPara) == true)
                    .ToList();
            }
            if (machineQuery.ConnectState.HasValue)
            {
                machines = machines.Where(t => t.ConnectState == machineQuery.ConnectState.Value).ToList();
            }

            if (machineQuery.DeviceRunState.HasValue)
            {
                // Run state is computed by GetDeviceRunSate both here and in the projection, so it
                // is evaluated again for each surviving machine.
                machines = machines.Where(t => t.GetDeviceRunSate() == machineQuery.DeviceRunState.Value).ToList();
            }

            // MachineType, CommWay and ProtoclType go through GetDisplayName, so a DisplayName
            // attribute wins over the type name. TargetDevice always uses the protocol's FullName.
            // PackageCount defaults to 1 for devices that are not BaseProtocol.
            // LastScanSuccessTime reads the Reading of the Sys_LastScanSuccessTime entry in each
            // device's SystemReg.
            return machines.Select(t => new MachineRunInfo
            {
                GroupName = t.DeviceConfig.GroupName,
                Desc = t.DeviceConfig.Desc,
                DeviceID = t.DeviceConfig.DeviceID,
                MachineType = GetDisplayName(t.GetType()),
                CommWay = GetDisplayName(t.BaseDevice.Comm?.GetType()),
                CommParameter = t.BaseDevice?.Comm?.CommInfo,
                ProtoclType = GetDisplayName(t.BaseDevice?.GetType()),
                DeviceAddress = t.DeviceConfig.DeviceAddress,
                TargetDevice = t.BaseDevice.GetType().FullName,
                PackageCount = (t.BaseDevice as BaseProtocol)?.PackageCount ?? 1,
                ConnectState = t.BaseDevice.ConnectState,
                TagCount = t.BaseDevice.ListenReg.Count,
                PollRate = t.BaseDevice?.PollRate,
                ScanPeriod = t.BaseDevice?.ScanPeriod,
                LastValueChangeTime = t.BaseDevice?.LastValueChangeTime,
                Simulated = t.BaseDevice?.Simulated,
                IsAlarmed = t.BaseDevice?.IsAlarmed,
                DeviceRunState = t.GetDeviceRunSate(),
                LastScanSuccessTime = t.BaseDevice.SystemReg["Sys_LastScanSuccessTime"].Reading
            }).ToList();
        }

        #endregion

        #region 数据转发

        /// <summary>
        /// Column properties use dotted paths (Config.X, Monitor.X) that follow the nested Config
        /// and Monitor objects of DataTransmitRunInfo returned by GetDataTransmitTask.
        /// </summary>
        public CommonQueryPage GetDataTransimtQueryPage()
        {
            var result = CommonQueryPage.CreatePage<DataTransmitQuery, DataTransmitQuery>();
            result.MainTableColumns.Clear();

            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "分组",
                MinWidth = 60,
                Property = "Config.GroupName"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "任务名称",
                MinWidth = 60,
                Property = "Config.TransmitTask"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "源通道",
                MinWidth = 140,
                Property = "Config.SrcChannel"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "源参数",
                MinWidth = 160,
                Property = "Config.SrcComInfo"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "分发通道",
                MinWidth = 140,
                Property = "Config.DstChannel"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "分发参数",
                MinWidth = 160,
                Property = "Config.DstComInfo"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "源连接数",
                MinWidth = 100,
                Property = "Monitor.SrcClientCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "接收包",
                MinWidth = 100,
                Property = "Monitor.RxPackageCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "接收字节",
                MinWidth = 100,
                Property = "Monitor.RxCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "最后接收时间",
                MinWidth = 100,
                Property = "Monitor.LastReceiveDate"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "分发连接数",
                MinWidth = 100,
                Property = "Monitor.DstClientCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "发送包",
                MinWidth = 100,
                Property = "Monitor.TxPackageCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "发送字节",
                MinWidth = 100,
                Property = "Monitor.TxCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "最后发送时间",
                MinWidth = 100,
                Property = "Monitor.LastSendDate"
            });


            result.PageConfig.PageTitle = "数据转发监控";
            result.PageConfig.EnableAutoRefresh = true;
            return result;
        }

        /// <summary>
        /// Filters in the same way as GetMachineRunInfo: case-sensitive substring matches, null
        /// fields rejected by "== true", empty criteria ignored. The communication parameters are
        /// matched on their ToString form.
        /// </summary>
        public IEnumerable<DataTransmitRunInfo> GetDataTransmitTask(DataTransmitQuery dataTransmitQuery)
        {
            var tasks = MachineServer.GetDataTransmitTask();
            if (!string.IsNullOrEmpty(dataTransmitQuery.GroupName))
            {
                tasks = tasks.Where(t => t.Config.GroupName?.Contains(dataTransmitQuery.GroupName) == true).ToList();
            }

            if (!string.IsNullOrEmpty(dataTransmitQuery.TaskName))
            {
                tasks = tasks.Where(t => t.Config.TransmitTask?.Contains(dataTransmitQuery.TaskName) == true).ToList();
            }

            if (!string.IsNullOrEmpty(dataTransmitQuery.SrcPara))
            {
                tasks = tasks.Where(t => t.Config.SrcComInfo?.ToString().Contains(dataTransmitQuery.SrcPara) == true).ToList();
            }

            if (!string.IsNullOrEmpty(dataTransmitQuery.DstPara))
            {
                tasks = tasks.Where(t => t.Config.DstComInfo?.ToString().Contains(dataTransmitQuery.DstPara) == true).ToList();
            }

            // The projection copies only the display fields of each task's config and turns both
            // ComInfo objects into strings for the grid. Monitor is assigned directly from the
            // task.
            return tasks.Select(t => new DataTransmitRunInfo
            {
                Config = new DataTransmitConfigRunInfo
                {
                    GroupName = t.Config.GroupName,
                    IsEnable = t.Config.IsEnable,
                    TransmitTask = t.Config.TransmitTask,
                    OutputMessage = t.Config.OutputMessage,
                    SrcChannel = t.Config.SrcChannel,
                    DstChannel = t.Config.DstChannel,
                    SrcComInfo = t.Config.SrcComInfo.ToString(),
                    DstComInfo = t.Config.DstComInfo.ToString()
                },
                Monitor = t.Monitor
            }).ToList();
        }

        #endregion

        #region 报警记录

        /// <summary>
        /// The range is created as UserDefine and then set to OneWeek, so the page opens with a
        /// one-week alarm window. V_Base_AlarmLog, the second type argument, defines the result
        /// rows.
        /// </summary>
        public CommonQueryPage GetAlarmQueryPage()
        {
            var alarmQuery = new AlarmLogQueryModel()
            {
                AlarmTime = new DateRange(Schedual.Instance) { TimeInterval = DateRangeInterval.UserDefine }
            };
            alarmQuery.AlarmTime.TimeInterval = DateRangeInterval.OneWeek;
            var result = CommonQueryPage.CreatePage<AlarmLogQueryModel, V_Base_AlarmLog>(alarmQuery, new V_Base_AlarmLog());
            result.PageConfig.PageTitle = "报警记录";
            return result;
        }

        /// <summary>
        /// The alarm table comes from the server and is null when none is defined; in that case a
        /// failed response with a message is returned and no query runs. Otherwise the table is
        /// attached to the query model and the asynchronous query is waited on synchronously
        /// through Result.
        /// </summary>
        public RpcResponse<QueryResult<V_Base_AlarmLog>> GetHistoryAlarms(AlarmLogQueryModel alarmQuery)
        {
            var queryTable = MachineServer.GetAlarmLogTable;
            if (queryTable != null)
            {
                alarmQuery.SourceTable = queryTable;
                return BaseQuery.GetQueryResult<V_Base_AlarmLog>(alarmQuery).Result;
            }

            return new RpcResponse<QueryResult<V_Base_AlarmLog>>()
            {
                IsSucceed = false,
                Error = new Error() { Message = "报警记录表没有定义" }
            };
        }
        #endregion

        #region 设备运行记录
        /// <summary>
        /// Same setup as the alarm page: a one-week default range on StartTime, with
        /// DeviceRunStateLogModel as the row type.
        /// </summary>
        public CommonQueryPage GetDeviceStateResumeQueryPage()
        {
            var queryModel = new DeviceRunStateQueryModel()
            {
                StartTime = new DateRange(Schedual.Instance) { TimeInterval = DateRangeInterval.UserDefine }
            };
            queryModel.StartTime.TimeInterval = DateRangeInterval.OneWeek;
            var result = CommonQueryPage.CreatePage<DeviceRunStateQueryModel, DeviceRunStateLogModel>(queryModel, new DeviceRunStateLogModel());
            result.PageConfig.PageTitle = "设备运行记录";
            return result;
        }

        /// <summary>
        /// Time of the last run-state duration refresh, in UTC. It starts at construction, so the
        /// first query inside the first ten seconds does not trigger a refresh.
        /// </summary>
        private DateTime LastUpdateRunStateDuration = DateTime.UtcNow;

        /// <summary>
        /// The server's stopwatch, shared by reference; MachineRunTime in GetMachineServerInfo
        /// reads its Elapsed value.
        /// </summary>
        private readonly Stopwatch RunTimeStopWatch;

        /// <summary>
        /// Before querying the run-state table, this may ask the server to update the stored
        /// run-state durations so open periods show current lengths. Refreshes are throttled to at
        /// most one per ten seconds across all callers of this instance.
        /// </summary>
        public RpcResponse<QueryResult<DeviceRunStateLogModel>> GetDeviceStateResume(
            DeviceRunStateQueryModel runStateQuery)
        {
            var queryTable = MachineServer.GetDeviceStateTable;
            if (queryTable != null)
            {
                runStateQuery.SourceTable = queryTable;

                // Throttle check. For example, if the last refresh was at 12:00:00 UTC, queries up
                // to 12:00:10 only read the table, and the first query after that refreshes, moves
                // the timestamp, and then reads.
                if ((DateTime.UtcNow - LastUpdateRunStateDuration).TotalSeconds > 10)
                {
                    // The timestamp is moved before UpdateRunStateDuration runs, so a refresh that
                    // throws still starts a new ten-second window.
                    LastUpdateRunStateDuration = DateTime.UtcNow;
                    MachineServer.UpdateRunStateDuration();
                }

                return BaseQuery.GetQueryResult<DeviceRunStateLogModel>(runStateQuery).Result;
            }

            return new RpcResponse<QueryResult<DeviceRunStateLogModel>>()
            {
                IsSucceed = false,
                Error = new Error() { Message = "运行记录表没有定义" }
            };
        }

        #endregion

        #region 常量寄存器

        /// <summary>
        /// Uses the default columns generated from ConstRegValueItem, since no column list is
        /// supplied.
        /// </summary>
        public CommonQueryPage GetConstRegQueryPage()
        {
            var result = CommonQueryPage.CreatePage<ConstRegQueryModel, ConstRegValueItem>();

            result.PageConfig.PageTitle = "常量寄存器";

            return result;
        }

        /// <summary>
        /// Same pattern as the alarm query: attach the server's constant-register table if it
        /// exists, wait on the query, or return a failed response when the table is not defined.
        /// </summary>
        public RpcResponse<QueryResult<ConstRegValueItem>> GetConstRegInfo(ConstRegQueryModel constRegQuery)
        {
            var queryTable = MachineServer.GetConstRegTable;
            if (queryTable != null)
            {
                constRegQuery.SourceTable = queryTable;

                return BaseQuery.GetQueryResult<ConstRegValueItem>(constRegQuery).Result;
            }

            return new RpcResponse<QueryResult<ConstRegValueItem>>()
            { IsSucceed = false, Error = new Error() { Message = "常量记录表没有定义" } };
        }

        #endregion

        #region 数据库同步

        /// <summary>
        /// Columns point into the Config and Monitor objects of DatabaseSyncRunInfo. Trigger
        /// columns read the two strings built in GetDatabaseSyncTask.
        /// </summary>
        public CommonQueryPage GetDatabaseSyncQueryPage()
        {
            var result =
                CommonQueryPage.CreatePage<DatabaseSyncTaskQuery, DatabaseSyncTaskQuery>();

            result.MainTableColumns.Clear();
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "分组",
                MinWidth = 60,
                Property = "Config.GroupName"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "任务名称",
                MinWidth = 80,
                Property = "Config.TaskName"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "源数据库",
                MinWidth = 80,
                Property = "Config.SrcDatabase"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "源数据表",
                MinWidth = 100,
                Property = "Config.SrcTableName"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "目标库",
                MinWidth = 90,
                Property = "Config.DstDatabase"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "目标表",
                MinWidth = 120,
                Property = "Config.DstTableName"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "触发方式",
                MinWidth = 80,
                Property = "Config.TriggerConfig.TriggerModel"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "触发参数",
                MinWidth = 80,
                Property = "Config.TriggerConfig.TriggerParameter"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "总次数",
                MinWidth = 60,
                Property = "Monitor.TotalExcuteCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "成功次数",
                MinWidth = 80,
                Property = "Monitor.ExcuteSucceedCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "失败次数",
                MinWidth = 80,
                Property = "Monitor.ExcuteFailCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "执行时长",
                MinWidth = 80,
                Property = "Monitor.Elapsed"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "状态",
                MinWidth = 40,
                Property = "Monitor.IsSucceed"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "最后执行日期",
                MinWidth = 130,
                Property = "Monitor.LastExcuteDate"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "执行结果",
                MinWidth = 80,
                Property = "Monitor.ExcuteMessage"
            });
            result.PageConfig.PageTitle = "数据库同步监控";

            result.PageConfig.EnableAutoRefresh = true;

            return result;
        }

        /// <summary>
        /// Applies the same substring filters as the other task queries, here on the DataSyncConfig
        /// fields, then projects each task into a DatabaseSyncRunInfo.
        /// </summary>
        public List<DatabaseSyncRunInfo> GetDatabaseSyncTask(DatabaseSyncTaskQuery databaseSyncTaskQuery)
        {
            var tasks = MachineServer.GetDatabaseSyncTask();
            if (!string.IsNullOrEmpty(databaseSyncTaskQuery.GroupName))
            {
                tasks = tasks.Where(t => t.DataSyncConfig.GroupName?.Contains(databaseSyncTaskQuery.GroupName) == true)
                    .ToList();
            }

            if (!string.IsNullOrEmpty(databaseSyncTaskQuery.TaskName))
            {
                tasks = tasks.Where(t => t.DataSyncConfig.TaskName?.Contains(databaseSyncTaskQuery.TaskName) == true)
                    .ToList();
            }

            if (!string.IsNullOrEmpty(databaseSyncTaskQuery.SrcTable))
            {
                tasks = tasks
                    .Where(t => t.DataSyncConfig.SrcTableName?.Contains(databaseSyncTaskQuery.SrcTable) == true)
                    .ToList();
            }

            if (!string.IsNullOrEmpty(databaseSyncTaskQuery.Srcdb))
            {
                tasks = tasks.Where(t => t.DataSyncConfig.SrcDatabase?.Contains(databaseSyncTaskQuery.Srcdb) == true)
                    .ToList();
            }

            if (!string.IsNullOrEmpty(databaseSyncTaskQuery.DstTable))
            {
                tasks = tasks
                    .Where(t => t.DataSyncConfig.DstTableName?.Contains(databaseSyncTaskQuery.DstTable) == true).ToList();
            }

            if (!string.IsNullOrEmpty(databaseSyncTaskQuery.Dstdb))
            {
                tasks = tasks.Where(t => t.DataSyncConfig.DstDatabase?.Contains(databaseSyncTaskQuery.Dstdb) == true)
                    .ToList();
            }

            return tasks.Select(t => new DatabaseSyncRunInfo
            {
                Config = new DataBaseSyncConfigRunInfo
                {
                    GroupName = t.DataSyncConfig.GroupName,
                    IsEnable = t.DataSyncConfig.IsEnable,
                    TaskName = t.DataSyncConfig.TaskName,
                    SrcDatabase = t.DataSyncConfig.SrcDatabase,
                    SrcTableName = t.DataSyncConfig.SrcTableName,
                    DstDatabase = t.DataSyncConfig.DstDatabase,
                    DstTableName = t.DataSyncConfig.DstTableName,
                    TriggerConfig = new DatabaseSyncTriggerConfingRunInfo
                    {
                        TriggerModel = $"{t.DataSyncConfig.TriggerConfig.TriggerModel}",
                        TriggerParameter = t.DataSyncConfig.TriggerConfig.ToString()
                    },
                },
                Monitor = t.Monitor
            }).ToList();
        }

        #endregion

        #region 机器人发送信息

        /// <summary>
        /// Looks up the robot by name on the server. When it exists, the outcome of Robot.SendMsg
        /// is returned; when it does not, a failed response with a not-found message is returned
        /// and nothing is sent.
        /// </summary>
        public RpcResponse<MsgSendResult> RobotSendMsg(string robotName, string txt, List<string> mentionedMobileList)
        {
            var result = new RpcResponse<MsgSendResult>
            {
                IsSucceed = true,
            };
            var robot = MachineServer.GetMsgRobot(robotName);
            if (robot != null)
            {
                var msgResult = Robot.SendMsg(robot, txt, mentionedMobileList);
                result.Data = msgResult;

                return msgResult;
            }

            result.IsSucceed = false;
            result.Error = new Error() { Message = "机器人资源没有找到" };
            return result;
        }

        #endregion

        #region 获取寄存器值

        /// <summary>
        /// Select is deferred, so each path is resolved, and any exception from GetRegByPath
        /// thrown, only when the returned sequence is enumerated, for example while it is
        /// serialized. Enumerating twice reads the registers twice.
        /// </summary>
        internal object GetRegsByPath(List<string> paths)
        {
            return paths.Select(t => GetRegByPath(t));
        }

        /// <summary>
        /// Expects "DeviceID.Variable" with exactly one dot. For "PLC1.Temp", the machine PLC1 must
        /// exist as a BasePLCMachine, and Temp must be one of its listen registers. A path like
        /// "A.B.C", a missing machine, and a missing register each throw an Exception with a
        /// message.
        /// </summary>
        internal object GetRegByPath(string path)
        {
            var pathArr = path.Split('.');
            if (pathArr.Length == 2)
            {
                var deviceMachine =
                    MachineServer.GetMachine<BasePLCMachine>(pathArr[0]);
                if (deviceMachine != null)
                {
                    var reg = deviceMachine.GetListenReg(pathArr[1]);
                    if (reg != null)
                    {
                        return RegToSend(reg);
                    }
                    else
                    {
                        throw new Exception($"设备 {pathArr[0]} 没有找到 {pathArr[1]}");
                    }
                }
                else
                {
                    throw new Exception($"{pathArr[0]}  设备不存在");
                }
            }
            else
            {
                throw new Exception($"{path}  地址不正确");
            }
        }

        /// <summary>
        /// Concatenates the registers of each group in the given order. The first group that fails
        /// throws out of the loop, so no partial list is returned.
        /// </summary>
        internal List<object> GetRegsByGroups(List<string> groupsPath)
        {
            var result = new List<object>();
            foreach (var groupPath in groupsPath)
            {
                result.AddRange(GetRegsByGroup(groupPath));
            }

            return result;
        }

        /// <summary>
        /// Uses the same "DeviceID.Group" form as register paths. Group names are compared after
        /// ToUpper on both sides, so "pumps" matches "PUMPS". A register with a null GroupName
        /// never matches. An empty match throws instead of returning an empty list.
        /// </summary>
        internal List<object> GetRegsByGroup(string groupPath)
        {
            var pathArr = groupPath.Split('.');
            if (pathArr.Length == 2)
            {
                var deviceMachine =
                    MachineServer.GetMachine<BasePLCMachine>(pathArr[0]);
                if (deviceMachine != null)
                {
                    var reg = deviceMachine.ListenReg.Values.Where(t => t.Comment.GroupName?.ToUpper() == pathArr[1].ToUpper());
                    if (reg.Any())
                    {
                        return reg.Select(t => RegToSend(t)).ToList();
                    }
                    else
                    {
                        throw new Exception($"设备 {pathArr[0]} 没有找到 {pathArr[1]} 分组");
                    }
                }
                else
                {
                    throw new Exception($"{pathArr[0]}  设备不存在");
                }
            }
            else
            {
                throw new Exception($"{groupPath}  分组不正确");
            }
        }

        #endregion

        #region 查询报警

        /// <summary>
        /// Gathers alarms device by device in the given order. On the first device that fails its
        /// lookup, it returns that error together with the alarms collected so far, and the
        /// remaining IDs are not checked.
        /// </summary>
        internal RpcResponse<List<Alarm<string>>> GetDevicesAlarms(List<string> deviceIds)
        {
            var result = new List<Alarm<string>>();
            foreach (var deviceId in deviceIds)
            {
                var alarmResult = GetAlarms(deviceId);
                if (alarmResult.Error != null)
                {
                    return new RpcResponse<List<Alarm<string>>>()
                    {
                        Error = alarmResult.Error,
                        Data = result
                    };
                }

                result.AddRange(alarmResult.Data);
            }

            return result;
        }

        /// <summary>
        /// Alarm tags are rebuilt as "DeviceID.Variable" from the alarm's register, giving the same
        /// path form that GetRegByPath accepts. Each alarm is cast to Alarm&lt;RegInfo&gt; to reach
        /// its register, so every alarm from the device must be of that type for the cast to
        /// succeed.
        /// </summary>
        internal RpcResponse<List<Alarm<string>>> GetAlarms(string deviceId)
        {
            var checkResult = CheckDevice(deviceId, out var device);
            if (!checkResult.Data)
            {
                return new RpcResponse<List<Alarm<string>>>()
                {
                    Data = null,
                    Error = checkResult.Error
                };
            }

            return device.BaseDevice.GetAlarms().Select(t => new Alarm<string>()
            {
                Tag = ((Alarm<RegInfo>)t).Tag.Protocol.DeviceID + "." + ((Alarm<RegInfo>)t).Tag.Comment.Variable,
                AlarmCode = t.AlarmCode,
                Desc = t.Desc,
                DurationTicks = t.DurationTicks,
                Id = t.Id,
                Level = t.Level,
                RecoverTime = t.RecoverTime,
                TriggedTime = t.TriggedTime
            }).ToList();
        }

        #endregion

        #region 获取设备信息

        /// <summary>
        /// An unknown ID returns an RpcResponse carrying the error; a known ID returns a small
        /// anonymous summary. The declared return type is object to allow both.
        /// </summary>
        internal object GetDeviceInfo(string deviceId)
        {
            var checkResult = CheckDevice(deviceId, out var device);
            if (!checkResult.Data)
            {
                return new RpcResponse<Dictionary<string, object>>()
                {
                    Data = null,
                    Error = checkResult.Error
                };
            }

            return new
            {
                MachineType = device.BaseDevice.GetType().FullName,
                CommInfo = device.BaseDevice.Comm?.CommInfo,
                ConnectState = device.BaseDevice.ConnectState,
                LastValueChangeTime = device.BaseDevice.LastValueChangeTime

            };
        }

        #endregion

        #region 获取指定设备的寄存器

        /// <summary>
        /// Register grid layout. The two enum-typed columns are built with CreateEnumColumn so
        /// their values show as enum names, and each then has its Property path set by hand. Auto
        /// refresh is off here, unlike the status pages.
        /// </summary>
        internal CommonQueryPage GetListenRegQueryPage()
        {
            var result = CommonQueryPage.CreatePage<ListenRegQuery, ListenRegQuery>();
            result.MainTableColumns.Clear();
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "分组",
                MinWidth = 40,
                Property = "Comment.GroupName"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "变量",
                MinWidth = 40,
                Property = "Comment.Variable"
            });
            var regTypeColumn = WebCommonHelper.CreateEnumColumn(typeof(SCADA.Drive.RegKind), "类型");
            regTypeColumn.MinWidth = 40;
            regTypeColumn.Property = "RegKind";
            result.MainTableColumns.Add(regTypeColumn);
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "寄存器",
                MinWidth = 60,
                Property = "RegName"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "地址",
                MinWidth = 40,
                Property = "Address"
            });
            var regTypeViewColumn = WebCommonHelper.CreateEnumColumn(typeof(RegViewType), "视图");
            regTypeViewColumn.MinWidth = 40;
            regTypeViewColumn.Property = "Comment.ViewType";
            result.MainTableColumns.Add(regTypeViewColumn);

            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "读数",
                MinWidth = 60,
                Property = "Reading"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "当前值",
                MinWidth = 60,
                Property = "Value"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "当前值(H)",
                MinWidth = 80,
                Property = "Value_H"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "旧值(H)",
                MinWidth = 60,
                Property = "OldValue"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "ASCII",
                MinWidth = 60,
                Property = "ASCII"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "Int32",
                MinWidth = 60,
                Property = "Int32"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "Int32(H)",
                MinWidth = 80,
                Property = "Int32_H"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "浮点数",
                MinWidth = 60,
                Property = "Float"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "双精度",
                MinWidth = 60,
                Property = "Double"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "注释",
                MinWidth = 60,
                Property = "Comment.Annotation"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "值变化",
                MinWidth = 60,
                Property = "LastValueChangeTime"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "更新间隔",
                MinWidth = 80,
                Property = "UpdateInterval"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "更新次数",
                MinWidth = 80,
                Property = "UpdateCount"
            });
            result.MainTableColumns.Add(new VxeGridColumn()
            {
                DisplayName = "状态",
                MinWidth = 60,
                Property = "UpdateRate"
            });

            result.PageConfig.PageTitle = "寄存器状态";
            result.PageConfig.EnableAutoRefresh = false;
            return result;
        }

        /// <summary>
        /// Incremental read for a grid that already holds values up to lastDate. Registers from the
        /// system, listen and memory collections are kept only if LastValueChangeTime is strictly
        /// later. For example, with lastDate 10:00:00, a change at 10:00:05 is sent but one at
        /// exactly 10:00:00 is not. Keys must be unique across the three collections or
        /// ToDictionary throws.
        /// </summary>
        internal RpcResponse<Dictionary<string, object>> GetNewListenRegValue(string deviceId, DateTime lastDate)
        {
            var checkResult = CheckDevice(deviceId, out var device);
            if (!checkResult.Data)
            {
                return new RpcResponse<Dictionary<string, object>>()
                {
                    Data = null,
                    Error = checkResult.Error
                };
            }

            return device.BaseDevice.SystemReg.Where(t => t.Value.LastValueChangeTime > lastDate)
                .Concat(device.BaseDevice.ListenReg.Where(t => t.Value.LastValueChangeTime > lastDate))
                .Concat(device.MemonryReg.Where(t => t.Value.LastValueChangeTime > lastDate))
                .ToDictionary(t => t.Key, t => RegToSend(t.Value));
        }

        /// <summary>
        /// Full snapshot of the same three collections as GetNewListenRegValue, without a time
        /// filter; the same rule on unique keys across collections applies.
        /// </summary>
        internal RpcResponse<Dictionary<string, object>> GetListenReg(string deviceId)
        {
            var checkResult = CheckDevice(deviceId, out var device);
            if (!checkResult.Data)
            {
                return new RpcResponse<Dictionary<string, object>>()
                {
                    Data = null,
                    Error = checkResult.Error
                };
            }

            return device.BaseDevice.SystemReg.Concat(device.BaseDevice.ListenReg)
                .Concat(device.MemonryReg).ToDictionary(t => t.Key, t => RegToSend(t.Value));
        }

        #endregion

        #region 查询地址数据

        /// <summary>
        /// Lets the protocol read the named registers on demand. A null result from ReadMulReg
        /// becomes a failed response whose message lists the names joined by commas, with error
        /// code 11.
        /// </summary>
        internal RpcResponse<Dictionary<string, object>> ReadMulReg(string deviceId, string[] regNames)
        {
            var checkResult = CheckDevice(deviceId, out var device);
            if (!checkResult.Data)
            {
                return new RpcResponse<Dictionary<string, object>>()
                {
                    Data = null,
                    Error = checkResult.Error
                };
            }

            var regs = device.BaseDevice?.ReadMulReg(regNames);
            if (regs != null)
            {
                return regs.ToDictionary(t => t.Key, t => RegToSend(t.Value));
            }

            return new RpcResponse<Dictionary<string, object>>()
            {
                IsSucceed = false,
                Error = new Error($"{string.Join(",", regNames)} 读取错误", 11)
            };
        }

        /// <summary>
        /// After the machine check, the read goes through the devices dictionary built from
        /// GetAllDevice, so the ID must key an entry there as well as among the machines. A null
        /// result becomes an error that names the register and the requested length.
        /// </summary>
        internal RpcResponse<Dictionary<string, object>> ReadNRegByCount(string deviceId, string regName, int dataLen)
        {
            var checkResult = CheckDevice(deviceId, out var device);
            if (!checkResult.Data)
            {
                return new RpcResponse<Dictionary<string, object>>()
                {
                    Data = null,
                    Error = checkResult.Error
                };
            }

            var regs = devices[deviceId].ReadNReg(regName, dataLen);
            if (regs != null)
            {
                return regs.ToDictionary(t => t.Key, t => RegToSend(t.Value));
            }

            return new RpcResponse<Dictionary<string, object>>()
            {
                Data = null,
                Error = new Error()
                    { Message = $"{regName},{dataLen} 读取错误" }
            };
        }

        #endregion

        /// <summary>
        /// Clears a single bit register. The check response object is reused as the result, with
        /// both IsSucceed and Data set to the outcome of ResetBit.
        /// </summary>
        internal RpcResponse<bool> ResetBit(string deviceId, string regName)
        {
            var checkResult = CheckReg(deviceId, regName, out var reg);
            if (!checkResult.Data)
            {
                return checkResult;
            }

            var r = reg.ResetBit();
            if (r)
            {
                MachineServer.Log.Info($"{deviceId}.{regName}  寄存器置位成功");
            }
            else
            {
                MachineServer.Log.Error($"{deviceId}.{regName}  寄存器置位败");
            }

            checkResult.IsSucceed = checkResult.Data = r;
            return checkResult;
        }

        /// <summary>
        /// Same flow as ResetBit but calls SetBit on the register, and logs through this class's
        /// Log.
        /// </summary>
        internal RpcResponse<bool> SetBit(string deviceId, string regName)
        {
            var checkResult = CheckReg(deviceId, regName, out var reg);
            if (!checkResult.Data)
            {
                return checkResult;
            }

            var r = reg.SetBit();
            if (r)
            {
                Log.Info($"{deviceId}.{regName}  寄存器置位成功");
            }
            else
            {
                Log.Error($"{deviceId}.{regName}  寄存器置位败");
            }

            checkResult.IsSucceed = checkResult.Data = r;
            return checkResult;
        }

        /// <summary>
        /// Passes the value as text to the register, which handles the conversion. A fresh response
        /// is returned instead of the check result, so on failure Data and IsSucceed are false and
        /// no Error is set.
        /// </summary>
        internal RpcResponse<bool> WriteSignalReg(string deviceId, string regName, string value)
        {
            var checkResult = CheckReg(deviceId, regName, out var reg);
            if (!checkResult.Data)
            {
                return checkResult;
            }

            var rsp = new RpcResponse<bool>() { Data = false };

            var r = reg.WriteReg(value);

            if (r)
            {
                Log.Info($"{deviceId}.{regName} 数据写入成功");
            }
            else
            {
                Log.Error($"{deviceId}.{regName} 数据写入错误,值是 {value}");
            }

            rsp.IsSucceed = rsp.Data = r;

            return rsp;
        }

        /// <summary>
        /// Writes several registers in one protocol call through the machine's BaseDevice. A
        /// success log lists only the register names; a failure log serializes the full
        /// name-to-value map to help diagnosis.
        /// </summary>
        internal RpcResponse<bool> WriteMulReg(string devcieId, Dictionary<string, string> values)
        {
            var checkResult = CheckDevice(devcieId, out var device);
            if (!checkResult.Data)
            {
                return checkResult;
            }

            var r = machines[devcieId].BaseDevice.WriteMulReg(values);
            if (r)
            {
                Log.Info($"{devcieId} 数据写入成功,寄存器是{SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(values.Keys.ToList())}");
            }
            else
            {
                Log.Error($"{devcieId} 数据写入错误,写入内容是:{SCADA.CommonLib.Helper.JsonHelper.JsonSerialize(values)}");
            }

            checkResult.IsSucceed = checkResult.Data = r;
            return checkResult;
        }

        /// <summary>
        /// Shared device guard. Data carries the answer: true with machine set when the ID exists,
        /// false with an Error message and machine left null otherwise. Each read of machines
        /// rebuilds the dictionary, so ContainsKey and the indexer each build one.
        /// </summary>
        private RpcResponse<bool> CheckDevice(string devcieId, out BaseMachine machine)
        {
            var rsp = new RpcResponse<bool>() { Data = false };
            machine = null;
            if (this.machines.ContainsKey(devcieId))
            {
                machine = machines[devcieId];
                rsp.Data = true;
            }
            else
            {
                rsp.Data = false;
                rsp.Error = new Error() { Message = $"{devcieId} 设备没找到" };
            }

            return rsp;
        }

        /// <summary>
        /// Runs CheckDevice first and returns its failure unchanged. Otherwise it looks the
        /// register up among the machine's listen registers, so system and memory registers are not
        /// found by this check.
        /// </summary>
        private RpcResponse<bool> CheckReg(string devcieId, string regName, out RegInfo reg)
        {
            var rsp = CheckDevice(devcieId, out _);
            if (!rsp.Data)
            {
                reg = null;
                return rsp;
            }

            reg = machines[devcieId].GetListenReg(regName);
            if (reg == null)
            {
                rsp.Data = false;
                rsp.Error = new Error() { Message = $"{devcieId}.{regName} 寄存器不存在" };
                return rsp;
            }

            rsp.Data = true;
            return rsp;
        }

        /// <summary>
        /// Raw write of integer words to a named register through the device dictionary, after the
        /// register check. The device returns an object carrying both the outcome and an error
        /// text, and the text is copied into the response only when the write fails.
        /// </summary>
        internal RpcResponse<bool> WriteReg(string devcieId, string regName, int[] paras)
        {
            var checkResult = CheckReg(devcieId, regName, out var reg);
            if (!checkResult.Data)
            {
                return checkResult;
            }

            var r = devices[devcieId].WriteReg(regName, paras.ToArray());
            if (r)
            {
                Log.Info($"{devcieId} 数据写入成功,寄存器是{regName}");
            }
            else
            {
                Log.Error($"{devcieId} 数据写入错误,寄存器是{regName},数据长度 {paras.Length}");
            }

            checkResult.IsSucceed = checkResult.Data = r.ReturnValue;
            if (!checkResult.Data)
            {
                checkResult.Error = new Error() { Message = $"{r.ErrorMessage}" };
            }

            return checkResult;
        }

        /// <summary>
        /// Flattens a register into an anonymous object holding its value in every numeric view
        /// plus the comment fields, so the serializer never walks the live RegInfo. RegDataType is
        /// null when the register has no RegArea; Comment is read without a null check.
        /// </summary>
        private object RegToSend(RegInfo reg)
        {
            return new
            {
                RegName = reg.RegName,
                RegKind = reg.RegKind,
                Value = reg.Value,
                Short = reg.Short,
                UShort = reg.UShort,
                OldValue = reg.OldValue,
                Int32 = reg.Int32,
                UInt32 = reg.UInt32,
                Int64 = reg.Int64,
                UInt64 = reg.UInt64,
                Float = reg.Float,
                Double = reg.Double,
                LastUpdateTime = reg.LastUpdateTime,
                Address = reg.Address,
                ASCII = reg.ASCII,
                Comment = new
                {
                    GroupName = reg.Comment.GroupName,
                    Variable = reg.Comment.Variable,
                    Annotation = reg.Comment.Annotation,
                    Unit = reg.Comment.Unit,
                    ViewType = reg.Comment.ViewType,
                    Scale = reg.Comment.Scale,
                    Offset = reg.Comment.Offset
                },
                RegDataType = reg.RegArea?.RegDataType,
                Reading = reg.Reading,
                ReadingWithoutUnit = reg.ReadingWithoutUnit,
                State = reg.State,
                LastValueChangeTime = reg.LastValueChangeTime,
                StringValue = reg.StringValue
            };
        }


        /// <summary>
        /// Convenience overload for boards without a password; it passes an empty password on.
        /// </summary>
        public RpcResponse<MiniBoardDto> GetMiniBoard(string boardId)
        {
            return GetMiniBoard(boardId, "");
        }

        /// <summary>
        /// The caller sends a hash, which is compared with MD5Helper.ToMD5 of the configured
        /// password. There are three outcomes: a password is set but none was sent (prompt message
        /// only), no password is set or the hash matches (full board), or a password is set and the
        /// hash differs (error message only). IsSucceed stays true in all three; only an unknown
        /// board ID sets it false.
        /// </summary>
        public RpcResponse<MiniBoardDto> GetMiniBoard(string boardId, string password)
        {
            var result = new RpcResponse<MiniBoardDto>() { IsSucceed = true };
            var miniBoardConfig = MachineServer.GetMiniBoard(boardId);
            if (miniBoardConfig != null)
            {
                var dataDto = new MiniBoardDto();
                if (!string.IsNullOrEmpty(miniBoardConfig.Password) && string.IsNullOrEmpty(password))
                {
                    dataDto.Message = "请输入密码访问看板";
                }
                else if (string.IsNullOrEmpty(miniBoardConfig.Password) ||
                         FixedTimeEquals(password, MD5Helper.ToMD5(miniBoardConfig.Password)))
                {
                    dataDto.BoardDesc = miniBoardConfig.BoardDesc;
                    dataDto.BoardId = miniBoardConfig.BoardID;
                    dataDto.BoardName = miniBoardConfig.BoardName;
                    dataDto.SubTitle = miniBoardConfig.SubTitle;
                    dataDto.BoardStyle = miniBoardConfig.BoardStyle;
                    dataDto.CssLayout = miniBoardConfig.CssLayout;
                    dataDto.MachineId = miniBoardConfig.MachineId;
                    dataDto.RefreshCycle = miniBoardConfig.RefreshCycle;
                    dataDto.TimeStamp = DateTime.Now;
                    dataDto.MiniBoardItems = new Dictionary<string, MiniBoardItemDto>();
                    // Only enabled items are sent, keyed by item.Key; assigning through the
                    // indexer means a repeated key keeps the last item. Data is null when the
                    // item's linked register cannot be resolved.
                    foreach (var item in miniBoardConfig.MiniBoardItems.Where(t => t.IsEnable).ToList())
                    {
                        var reg = MachineServer.GetLinkTargetReg(item.LinkReg);
                        dataDto.MiniBoardItems[item.Key] = new MiniBoardItemDto()
                        {
                            Title = item.Title,
                            Desc = item.Desc,
                            Key = item.Key,
                            BoardStyle = item.BoardStyle,
                            MiniBoardItemType = item.MiniBoardItemType,
                            Data = reg == null
                                ? null
                                : new MiniBoarItemDataDto(reg),
                            Paras = item.Paras.ToDictionary(pItem => pItem.ParaName,
                                pItem =>
                                {
                                    // Each parameter's machine and variable are wrapped in a new
                                    // LinkReg and resolved like the item's main link, and an
                                    // unresolved one maps to null. Paras is built with
                                    // ToDictionary, so two parameters with the same ParaName
                                    // throw.
                                    var pReg = MachineServer.GetLinkTargetReg(new LinkReg()
                                    {
                                        ParentMachineId = pItem.ParentMachineId,
                                        MachineId = pItem.MachineId,
                                        Variable = pItem.Variable
                                    });
                                    if (pReg == null)
                                    {
                                        return null;
                                    }

                                    return new MiniBoarItemDataDto(pReg);
                                })
                        };
                    }
                }
                else if (!string.IsNullOrEmpty(miniBoardConfig.Password))
                {
                    dataDto.Message = "密码错误，无法访问看板";
                }

                result.Data = dataDto;
            }
            else
            {
                result.IsSucceed = false;
                result.Error = new Error() { Message = $"简易看板 {boardId} 没有找到" };
            }

            return result;
        }

        /// <summary>
        /// Compares every position of the shorter string instead of stopping at the first mismatch.
        /// Differences are ORed into diff, which starts as the XOR of the lengths. For example,
        /// "abc" against "abd" gives 'c'^'d', which is non-zero, so false. "ab" against "abc"
        /// starts with 2^3 = 1, so it is false even though the shared prefix matches. Two nulls are
        /// equal; one null is not.
        /// </summary>
        private static bool FixedTimeEquals(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            var diff = a.Length ^ b.Length;
            for (var i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }

            return diff == 0;
        }

        /// <summary>
        /// Prefers the DisplayName attribute on the type and falls back to FullName; a null type
        /// yields null, so a missing Comm shows as an empty cell.
        /// </summary>
        private string GetDisplayName(Type type)
        {
            if (type == null)
            {
                return null;
            }

            var dt = type.GetCustomAttribute<DisplayNameAttribute>();
            if (dt == null)
            {
                return type.FullName;
            }

            return dt.DisplayName;
        }
    }
}
