/*
 * Holds the whole plugin configuration as one JSON-serialized object: devices, barcode readers,
 * transfer, sync and webhook tasks, dictionaries, alarm codes, message robots, accounts, database
 * resources and mini boards. Load reads the file, or falls back to a default built by the private
 * constructor, and moves its lists into the current instance. It also fills in link and parent
 * machine ids that the file does not carry, and builds private lookup dictionaries keyed by name.
 * Most internal Get methods read those dictionaries, so Load must run before them. Save writes the
 * instance back as JSON, and Compare diffs two configurations by device UID into removed, added
 * and changed devices and readers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.DataDictionary;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.BarcodeConfig;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using SCADA_DAQ.Plugin.Machine.HDA;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA_DAQ.Plugin.Machine.WebHook;

namespace SCADA_DAQ.Plugin.Machine
{
    /// <summary>
    /// Public list properties are the serialized content; properties marked JsonIgnore and the
    /// private _deviceDic field are runtime state derived from those lists.
    /// </summary>
    public class DeviceCfg
    {

        /// <summary>
        /// Replaced by Load from the file; in a default configuration only CreateTime is set, to
        /// the local time the default was built.
        /// </summary>
        public ProjectInfo ProjectInfo { get; set; }


        /// <summary>
        /// 采集设备集合
        /// </summary>
        public List<DeviceConfig> Devices { get; set; } = new List<DeviceConfig>();
        /// <summary>
        /// 采集条码枪集合
        /// </summary>
        public List<BarcodeReaderConfig> BarcodeReaders { get; set; } = new List<BarcodeReaderConfig>();

        /// <summary>
        /// 数据转存Task集合
        /// </summary>
        public List<HDATaskConfig> HDATasks { get; set; } = new List<HDATaskConfig>();

        /// <summary>
        /// Copied by Load as it is; unlike HDA and webhook tasks, its mappings get no machine ids
        /// filled in.
        /// </summary>
        public List<DataSyncConfig> DatabseSyncTasks { get; set; } = new List<DataSyncConfig>();

        /// <summary>
        /// For each task, the Mapping values that have a LinkReg get their MachineId and
        /// ParentMachineId filled in by Load, the same way as HDATasks.
        /// </summary>
        public List<WebHookTaskConfig> WebHookTasks { get; set; } = new List<WebHookTaskConfig>();

        /// <summary>
        /// 域名资源集合
        /// </summary>
        public List<DictionaryItem> DictionaryItems { get; set; } = new List<DictionaryItem>();

        /// <summary>
        /// 报警编码
        /// </summary>
        public List<AlarmCodeModel> AlarmCodes { get; set; } = new List<AlarmCodeModel>();

        /// <summary>
        /// The only list that Load replaces with an empty one when the file gives null.
        /// </summary>
        public List<DataTransmitItemConfig> DataTransmitItems { get; set; } = new List<DataTransmitItemConfig>();

        /// <summary>
        /// Only enabled robots reach RobotDic, keyed by RobotName; when names are duplicated, the
        /// first enabled robot wins.
        /// </summary>
        public List<RobotConfig> Robots { get; set; } = new List<RobotConfig>();
        /// <summary>
        /// Load rebuilds each group's Accounts from the AccountInfos whose Name appears in the
        /// group's AccountIDs.
        /// </summary>
        public List<AccountGroupConfig> AccountGroups { get; set; } = new List<AccountGroupConfig>();

        /// <summary>
        /// GetAccount searches this list before AccountGroups, so an account shadows a group that
        /// has the same name.
        /// </summary>
        public List<AccountInfoConfig> AccountInfos { get; set; } = new List<AccountInfoConfig>();
        /// <summary>
        /// 标注点组集合
        /// </summary>
        public List<AnnotationGroup> AnnotationGroups { get; set; } = new List<AnnotationGroup>();
        /// <summary>
        /// 数据库资源集合
        /// </summary>
        public List<DataBaseResource> DataBaseResources { get; set; } = new List<DataBaseResource>();

        /// <summary>
        /// Load indexes enabled boards by BoardID in MiniBoardDic; two enabled boards with the same
        /// BoardID make ToDictionary throw during Load.
        /// </summary>
        public List<MiniBoardConfig> MiniBoards { get; set; } = new List<MiniBoardConfig>();


        /// <summary>
        /// 文件路径
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; set; }
        /// <summary>
        /// 索引
        /// </summary>
        private Dictionary<string, BaseDeviceConfig> _deviceDic;
        /// <summary>
        /// Built by Load from enabled DictionaryItems grouped by DictionaryName; each value holds
        /// every enabled item of that name, in list order.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, List<DictionaryItem>> DictionaryDic { get; set; }
        /// <summary>
        /// Enabled AlarmCodes grouped by AlarmType, each value keeping all codes of that type in
        /// list order.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, List<AlarmCodeModel>> DicAlarmType { get; set; }
        /// <summary>
        /// Null until Load runs, so GetMsgRobot and GetAllMsgRobots need Load first.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, RobotConfig> RobotDic { get; set; }

        /// <summary>
        /// Maps ResourceName to the DataBaseConfig of the first resource with that name; no
        /// IsEnable filter is applied.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, DataBaseConfig> DataBaseResourcesDic { get; set; }

        /// <summary>
        /// Null until Load runs; only enabled boards are in it, and GetMiniBoard reads it.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, MiniBoardConfig> MiniBoardDic { get; set; }

        /// <summary>
        /// Returns null for a null, empty or unknown name; with the default resources, "Sqlite"
        /// yields the config whose path is Data/Platform.db.
        /// </summary>
        internal DataBaseConfig GetDataBaseResource(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                return null;
            if (DataBaseResourcesDic.TryGetValue(resourceName, out DataBaseConfig config))
            {
                return config;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取机器人信息
        /// </summary>
        /// <param name="robotName"></param>
        /// <returns></returns>
        internal RobotConfig GetMsgRobot(string robotName)
        {
            // A null or empty name returns null at once, which also keeps TryGetValue from
            // receiving a null key, which would throw.
            if (string.IsNullOrEmpty(robotName))
                return null;
            if (RobotDic.TryGetValue(robotName, out RobotConfig model))
            {
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取所有消息机器人
        /// </summary>
        /// <returns></returns>
        internal List<RobotConfig> GetAllMsgRobots()
        {
            // Returns a new list holding only enabled robots, one per name, because RobotDic was
            // filtered and deduplicated in Load.
            return RobotDic.Values.ToList();
        }

        /// <summary>
        /// Returns the list stored in DicAlarmType itself, not a copy, so changes the caller makes
        /// show up in later calls; returns null for an empty or unknown type.
        /// </summary>
        internal List<AlarmCodeModel> GetAlarmCodes(string alarmType)
        {
            if (string.IsNullOrEmpty(alarmType))
                return null;
            if (DicAlarmType.TryGetValue(alarmType, out List<AlarmCodeModel> model))
            {
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取账户信息
        /// </summary>
        /// <returns></returns>
        internal BaseAccount GetAccount(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Individual accounts are searched first; groups are searched only if no account has
            // this exact, case-sensitive name, and the result is null when neither matches.
            var model = AccountInfos.FirstOrDefault(t => t.Name == name);
            if (model != null) return model;
            var model2 = AccountGroups.FirstOrDefault(t => t.Name == name);

            return model2;

        }

        /// <summary>
        /// Builds a fresh list with all accounts first, then all groups; IsEnable is not checked
        /// here.
        /// </summary>
        internal List<BaseAccount> GetAllAccounts()
        {
            List<BaseAccount> list = new List<BaseAccount>();
            var accounts = AccountInfos.Cast<BaseAccount>();
            var groups = AccountGroups.Cast<BaseAccount>();
            list.AddRange(accounts);
            list.AddRange(groups);
            return list;
        }

        /// <summary>
        /// 获取母板信息
        /// </summary>
        /// <param name="boardId"></param>
        /// <returns></returns>
        internal MiniBoardConfig GetMiniBoard(string boardId)
        {
            // Only enabled boards are indexed, so a disabled board's ID returns null, just like an
            // unknown ID.
            if (string.IsNullOrEmpty(boardId))
                return null;
            if (MiniBoardDic.TryGetValue(boardId, out MiniBoardConfig model))
            {
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Example: after the default configuration is loaded, "开关" returns its two enabled items,
        /// key 1 then key 0, in list order.
        /// </summary>
        internal List<DictionaryItem> GetDictionary(string dictionaryName)
        {
            if (string.IsNullOrEmpty(dictionaryName))
                return null;
            if (DictionaryDic.TryGetValue(dictionaryName, out List<DictionaryItem> model))
            {
                return model;
            }
            else
            {
                return null;
            }
        }


        public DeviceCfg() { }
        /// <summary>
        /// Builds the default configuration that Load falls back to; with isInit false, every list
        /// stays empty as the property initializers set it.
        /// </summary>
        private DeviceCfg(bool isInit) : this()
        {
            if (isInit)
            {

                this.ProjectInfo = new ProjectInfo()
                {
                    CreateTime = DateTime.Now
                };

                // Five default resources, one for each DatabaseType used here, named Sqlite,
                // SqlServer, PostgreSql, MySql and Oracle; these names become the keys of
                // DataBaseResourcesDic.
                DataBaseResources = new List<DataBaseResource>()
                {
                    new DataBaseResource()
                    {
                        // Path.Combine joins the folder and file name with the platform separator,
                        // and the resulting path stays relative.
                        DataBaseConfig = new DataBaseConfig()
                        {
                            DBType = DatabaseType.Sqlite,
                            ResourceName = "Sqlite",
                            FilePath = Path.Combine("Data","Platform.db"),
                            Remark=""
                           

                        }
                    },

                    new DataBaseResource()
                    {
                        DataBaseConfig = new DataBaseConfig()
                        {
                            DBType = DatabaseType.SqlServer,
                            DatabaseServer = "127.0.0.1",
                            ResourceName= "SqlServer",
                            DataBaseName = "SCADA_DAQ",
                            UserName = "sa",
                            Password = "123456",
                            Remark=""


                        }
                    },
                    new DataBaseResource()
                    {
                        DataBaseConfig = new DataBaseConfig()
                        {
                            DBType = DatabaseType.NpgSql,
                            DatabaseServer = "127.0.0.1",
                            ResourceName= "PostgreSql",
                            DataBaseName = "SCADA_DAQ",
                            UserName = "sa",
                            Password = "123456",
                            Remark=""
                        }
                    },

                    new DataBaseResource()
                    {
                        DataBaseConfig = new DataBaseConfig()
                        {
                            DBType = DatabaseType.MySql,
                            DatabaseServer = "127.0.0.1",
                            ResourceName= "MySql",
                            DataBaseName = "SCADA_DAQ",
                            UserName = "postgres",
                            Password = "123456",
                            Remark=""
                        }
                    },

                    new DataBaseResource()
                    {
                        DataBaseConfig = new DataBaseConfig()
                        {
                            DBType = DatabaseType.Oracle,
                            DatabaseServer = "127.0.0.1",
                            ResourceName= "Oracle",
                            DataBaseName = "ORCL",
                            UserName = "root",
                            Password = "123456",
                            Remark=""
                        }
                    },




                };








                // 不需要从数据库中实时读取数据, 都封装了字典方便大家后续查阅
                DictionaryItems = new List<DictionaryItem>()
                {
                    new DictionaryItem()
                    {
                        // Items that share a DictionaryName form one value table; here keys 0, 1
                        // and 2 of the same name map a numeric state to its text, and
                        // GetDictionary returns all three.
                        DictionaryName="连接状态",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 0,
                        Value = "未知",
                        IsEnable=true,
                        Remark="0:未知,1:已连接,2:已断开",
                    },
                        new DictionaryItem()
                    {
                        DictionaryName="连接状态",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 1,
                        Value = "已连接",
                        IsEnable=true,
                        Remark="0:未知,1:已连接,2:已断开",
                        

                    },
                        new DictionaryItem()
                    {
                        DictionaryName="连接状态",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 2,
                        Value = "已断开",
                        IsEnable=true,
                        Remark="0:未知,1:已连接,2:已断开",
                        
                    },
                    new DictionaryItem()
                    {
                        DictionaryName="启用/禁用",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 1,
                        Value = "启用",
                        IsEnable=true,
                        Remark="1:启用,0:禁用",
                        
                    },

                    new DictionaryItem()
                    {
                        DictionaryName="启用/禁用",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 0,
                        Value = "禁用",
                        IsEnable=true,
                        Remark="1:启用,0:禁用",
                        
                    },

                    new DictionaryItem()
                    {
                        DictionaryName="禁用/禁用",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 1,
                        Value = "禁用",
                        IsEnable=true,
                        Remark="1:禁用,0:启用",
                        
                    },

                    new DictionaryItem()
                    {
                        DictionaryName="禁用/启用",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 0,
                        Value = "启用",
                        IsEnable=true,
                        Remark="1:禁用,0:启用",
                        
                    },

                     new DictionaryItem()
                    {
                        DictionaryName="检测结果",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 0,
                        Value = "未知",
                        IsEnable=true,
                        Remark="0:未知,1:OK,2:NG",
                        
                    },
                    new DictionaryItem()
                    {
                        DictionaryName="检测结果",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 1,
                        Value = "OK",
                        IsEnable=true,
                        Remark="0:未知,1:OK,2:NG",
                        
                    },
                     new DictionaryItem()
                    {
                        DictionaryName="检测结果",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 2,
                        Value = "NG",
                        IsEnable=true,
                        Remark="0:未知,1:OK,2:NG",
                        
                    },

                     new DictionaryItem()
                    {
                        DictionaryName="开关",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 1,
                        Value = "开",
                        IsEnable=true,
                        Remark="0:关,1:开",                        
                    },

                      new DictionaryItem()
                    {
                        DictionaryName="开关",
                        DictionaryType= DictionaryType.ValueTable,
                        Key = 0,
                        Value = "关",
                        IsEnable=true,
                        Remark="0:关,1:开",
                        
                    },
                };

















            }
        }

        /// <summary>
        /// Replaces this instance's content in place rather than returning a new object, so code
        /// holding a reference to this DeviceCfg sees the new lists after the call.
        /// </summary>
        public void Load(string fileName)
        {
            // FilePath is set even when the file is missing, so a later Save(out msg) writes the
            // defaults to this same path.
            FilePath = fileName;
            DeviceCfg cfgTemp;
            if (File.Exists(fileName))
            {
                // A null deserialization result falls back to the default configuration, the same
                // as a missing file.
                var temp = JsonHelper.JsonDeserialize<DeviceCfg>(File.ReadAllText(fileName));

                if (temp != null)
                {
                    cfgTemp = temp;
                }
                else
                {
                    cfgTemp = new DeviceCfg(true);
                }
            }
            else
            {
                cfgTemp = new DeviceCfg(true);
            }
            // The lists are taken over by reference from cfgTemp, not copied element by element.
            this.ProjectInfo = cfgTemp.ProjectInfo;
            this.Devices = cfgTemp.Devices;
            this.BarcodeReaders = cfgTemp.BarcodeReaders;
            this.AnnotationGroups = cfgTemp.AnnotationGroups;


            this.DataBaseResources = cfgTemp.DataBaseResources;
            // ToLookup followed by FirstOrDefault keeps the first resource per ResourceName, so
            // duplicate names do not throw as a direct ToDictionary would.
            DataBaseResourcesDic = cfgTemp.DataBaseResources.ToLookup(t => t.DataBaseConfig.ResourceName).ToDictionary(t => t.Key, t => t.FirstOrDefault()?.DataBaseConfig);


            this.HDATasks = cfgTemp.HDATasks;
            this.DatabseSyncTasks = cfgTemp.DatabseSyncTasks;

            this.WebHookTasks = cfgTemp.WebHookTasks;
            // Mapping links keep no machine id in the file; it is the item's, else the task's.
            foreach (var task in HDATasks)
            {
                // Runs after HDATasks has been assigned from cfgTemp, so the ids land on the
                // objects this instance now holds; mapping entries without a LinkReg are left
                // alone.
                foreach (var map in task.Mapping.Values.Where(t => t.LinkReg != null))
                {
                    map.LinkReg.MachineId = map.MachineId;
                    map.LinkReg.ParentMachineId = task.MachineId;
                }
            }
            foreach (var task in WebHookTasks)
            {
                foreach (var map in task.Mapping.Values.Where(t => t.LinkReg != null))
                {
                    map.LinkReg.MachineId = map.MachineId;
                    map.LinkReg.ParentMachineId = task.MachineId;
                }
            }


            this.DictionaryItems = cfgTemp.DictionaryItems;
            // Disabled items are dropped before grouping, so a dictionary whose items are all
            // disabled has no key, and GetDictionary returns null for it.
            DictionaryDic = cfgTemp.DictionaryItems.Where(
                  t => t.IsEnable).ToLookup(t => t.DictionaryName)
              .ToDictionary(t => t.Key, t => t.ToList());



            this.AlarmCodes = cfgTemp.AlarmCodes;
            // Same grouping as DictionaryDic but keyed by AlarmType; disabled codes never reach
            // GetAlarmCodes.
            DicAlarmType = cfgTemp.AlarmCodes.Where(t => t.IsEnable).ToLookup(t => t.AlarmType).ToDictionary(t => t.Key, t => t.ToList());


            this.DataTransmitItems = cfgTemp.DataTransmitItems;
            if (this.DataTransmitItems == null)
            {
                this.DataTransmitItems = new List<DataTransmitItemConfig>();

            }


            this.Robots = cfgTemp.Robots;
            // ToLookup followed by FirstOrDefault keeps the first enabled robot per RobotName
            // instead of throwing on duplicates.
            RobotDic = cfgTemp.Robots.Where(t => t.IsEnable).ToLookup(t => t.RobotName).ToDictionary(t => t.Key, t => t.FirstOrDefault());


            this.AccountGroups = cfgTemp.AccountGroups;
            this.AccountInfos = cfgTemp.AccountInfos;
            // AccountInfos is assigned before this loop because the loop reads it.
            foreach (var item in AccountGroups)
            {
                // AccountIDs is matched against account Name values; IDs that name no account are
                // skipped, and Accounts follows the order of AccountInfos, not of AccountIDs.
                item.Accounts = AccountInfos.Where(t => item.AccountIDs.Exists(p => p == t.Name)).ToList();
            }



            this.MiniBoards = cfgTemp.MiniBoards;

            foreach (var item in MiniBoards)
            {
                foreach (var miniBoardItem in item.MiniBoardItems)
                {
                    // Every item gets the board's MachineId as its parent, whether or not it has a
                    // LinkReg.
                    miniBoardItem.ParentMachineId = item.MachineId;
                    if (miniBoardItem.LinkReg != null)
                    {
                        // LinkReg keeps no machine id in the file; it is the item's, else the board's.
                        miniBoardItem.LinkReg.MachineId = miniBoardItem.MachineId;
                        miniBoardItem.LinkReg.ParentMachineId = item.MachineId;
                    }

                    foreach (var p in miniBoardItem.Paras)
                    {
                        // Each parameter takes the item's GetRealMachineId result, read after the
                        // item's ParentMachineId has been assigned above.
                        p.ParentMachineId = miniBoardItem.GetRealMachineId();
                    }
                }
            }
            // Built after the machine ids are filled in, from enabled boards only; a duplicate
            // BoardID among them throws here, after all the lists above have already been
            // replaced.
            MiniBoardDic = MiniBoards.Where(t => t.IsEnable).ToDictionary(t => t.BoardID, t => t);





        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        /// <param name="fileName"> 配置文件名称</param>
        /// <returns>是否配置成功</returns>
        public bool Save(string fileName, out string msg)
        {
            msg = "";
            try
            {
                // Serializes the whole instance; FilePath is marked JsonIgnore and the lookup
                // dictionaries are non-public, so only ProjectInfo and the public lists are
                // written.
                File.WriteAllText(fileName, JsonHelper.FormatJsonSerialize(this));

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null or invalid path, is reported through msg
                // with a false return instead of propagating.
                msg = ex.Message;
                return false;
            }
        }

        public bool Save(out string msg)
        {
            // Uses the path recorded by Load; without a prior Load, FilePath is null, the write
            // throws, and the method returns false with the message.
            return Save(this.FilePath, out msg);
        }



        /// <summary>
        /// 获取所有采集端配置
        /// </summary>
        /// <returns></returns>
        
        public List<BaseDeviceConfig> GetAllDevcieConfig()
        {
            var cfgs = new List<BaseDeviceConfig>();
            // Devices come before barcode readers in the result, and OfType drops null entries
            // from both lists.
            cfgs = cfgs.Concat(Devices.OfType<BaseDeviceConfig>()).Concat(BarcodeReaders.OfType<BaseDeviceConfig>()).ToList();
            return cfgs;
        }



        internal BaseDeviceConfig GetDeviceConfigByUid(string deviceId)
        {
            // The UID index is built once, on the first call, from the lists at that moment, and
            // Load does not rebuild it; a duplicate UID makes this ToDictionary throw.
            var dic = _deviceDic ?? (_deviceDic = GetAllDevcieConfig().ToDictionary(t => t.UID, t => t));
            if (_deviceDic.ContainsKey(deviceId))
            {
                return dic[deviceId];
            }
            return null;
        }


        /// <summary>
        /// 和旧配置相比较,判断是否有必要重启设备通信 或者 做其他的处理
        /// </summary>
        /// <param name="deviceCfg"></param>
        /// <returns></returns>

        public DeviceCfgDiff Compare(DeviceCfg deviceCfg)
        {
            // Called on the current configuration with the new one as the argument; AnnotationDiff
            // is created but no annotation changes are filled in here.
            DeviceCfgDiff cfgDiff = new DeviceCfgDiff()
            {
                DeviceDiff = new ConfigDiff<DeviceConfig>(),
                BarcodeReaderDiff = new ConfigDiff<BarcodeReaderConfig>(),
                AnnotationDiff = new ConfigDiff<AnnotationGroup>()
            };


            #region 比较采集端


            // Only enabled entries are compared, so disabling a device shows up as a deletion and
            // enabling one as an addition; UIDs must be unique among enabled entries, or
            // ToDictionary throws.
            var oldDevciecfg = GetAllDevcieConfig().Where(t => t.IsEnable).ToDictionary(t => t.UID, t => t);
            var newDevcieCfg = deviceCfg.GetAllDevcieConfig().Where(t => t.IsEnable).ToDictionary(t => t.UID, t => t);

            // Example: with old enabled UIDs {A, B} and new {B, C}, A goes to DelItems, C goes to
            // NewItems, and B is checked below as a possible modification.
            var delcfg = oldDevciecfg.Where(t => !newDevcieCfg.ContainsKey(t.Key)).Select(t => t.Value).ToList();
            cfgDiff.DeviceDiff.DelItems = delcfg.OfType<DeviceConfig>().ToList();
            cfgDiff.BarcodeReaderDiff.DelItems = delcfg.OfType<BarcodeReaderConfig>().ToList();



            var newcfgs = newDevcieCfg.Where(t => !oldDevciecfg.ContainsKey(t.Key)).Select(t => t.Value).ToList();
            cfgDiff.DeviceDiff.NewItems = newcfgs.OfType<DeviceConfig>().ToList();
            cfgDiff.BarcodeReaderDiff.NewItems = newcfgs.OfType<BarcodeReaderConfig>().ToList();




            var modifycfgs = newDevcieCfg.Where(t => oldDevciecfg.ContainsKey(t.Key)).Select(t => t.Value).ToList();

            var modifyDevice = modifycfgs.OfType<DeviceConfig>().ToList();
            foreach (var item in modifyDevice)
            {
                var oldDevice = oldDevciecfg[item.UID] as DeviceConfig;
                // A changed Protocol or DeviceType lists the device as both deleted (old instance)
                // and new (new instance), so it is recreated rather than updated; any other shared
                // device lands in ModifyItems even if nothing changed.
                if (item.Protocol != oldDevice.Protocol || item.DeviceType != oldDevice.DeviceType)
                {
                    cfgDiff.DeviceDiff.DelItems.Add(oldDevice);
                    cfgDiff.DeviceDiff.NewItems.Add(item);
                }
                else
                {
                    cfgDiff.DeviceDiff.ModifyItems.Add(item);
                }
            }


            var modifyBarcodeReader = modifycfgs.OfType<BarcodeReaderConfig>().ToList();
            foreach (var item in modifyBarcodeReader)
            {
                var oldDevice = oldDevciecfg[item.UID] as BarcodeReaderConfig;
                // A reader with the same UID counts as modified only when CommWay differs;
                // otherwise it is left out of every list.
                if (BarcodReaderConfigIsModify(item, oldDevice))
                {
                    cfgDiff.BarcodeReaderDiff.ModifyItems.Add(item);
                }
            }




            #endregion



            return cfgDiff;
        }

        /// <summary>
        /// PLC配置是否修改
        /// </summary>
        /// <param name="device1"></param>
        /// <param name="device2"></param>
        /// <returns></returns>
        private bool DeviceConfigIsModify(DeviceConfig device1, DeviceConfig device2)
        {
            return device1.ListenReg == device2.ListenReg ||
              device1.CommWay == device2.CommWay || device1.DeviceAddress == device2.DeviceAddress;

        }

        /// <summary>
        /// 条码枪配置是否修改
        /// </summary>
        /// <param name="device1"></param>
        /// <param name="device2"></param>
        /// <returns></returns>
        private bool BarcodReaderConfigIsModify(BarcodeReaderConfig device1, BarcodeReaderConfig device2)
        {
            // Only CommWay is compared, so changes to other reader settings do not count as a
            // modification.
            return device1.CommWay != device2.CommWay;
        }

    }
}
