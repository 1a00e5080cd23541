/*
 * Holds an editable copy of a device configuration and moves it between the stored model and the
 * editing screens. Load wraps each list of the DeviceCfg in an observable collection of per-item
 * view models. Check then runs one validator per section in a fixed order and returns the first
 * error text, or null when every section passes. Save writes the non-deleted items back into the
 * same model, clears each item's new/modified flags and lets the model persist itself. Load must
 * run before Check, Save or Clear, because Model and every collection stay null until then.
 */
using DynamicExpresso;
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.DataDictionary;
using SCADA.Drive;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.BarcodeConfig;
using SCADA_DAQ.Plugin.Machine.Config;
using SCADA_DAQ.Plugin.Machine.DataTransmit;
using SCADA_DAQ.Plugin.Machine.DatabaseSync;
using SCADA_DAQ.Plugin.Machine.HDA;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA_DAQ.Plugin.Machine.WebHook;
using SCADA_DAQ.Plugin.MachineUI.AccountManagement;
using SCADA_DAQ.Plugin.MachineUI.Config.DatabaseSync;
using SCADA_DAQ.Plugin.MachineUI.Config.HDA;
using SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard;
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using SCADA_DAQ.Plugin.MachineUI.Config.WebHook;
using SCADA_DAQ.Plugin.MachineUI.DataDictionary;
using SCADA_DAQ.Plugin.MachineUI.DataTransmit;
using SCADA.Expression;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SCADA.Comm;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    /// <summary>
    /// Model and the observable collections below form the shared state; Load, Save and Clear work
    /// on the same instances, and the validators read the collections passed to them or, in some
    /// cases, the collections of this instance directly.
    /// </summary>
    public class DeviceCfgViewModel
    {

        /// <summary>
        /// Private and assigned only by Load; Save writes its lists back into this same object, so
        /// a Save before any Load fails with a NullReferenceException.
        /// </summary>
        DeviceCfg Model { get; set; }
        public ProjectInfoViewModel ProjectInfo { get; set; }

 
        /// <summary>
        /// Besides being edited, this collection is searched by TriggerTaskConfigCheck to resolve
        /// each trigger task's MachineId to a device.
        /// </summary>
        public ObservableCollection<DeviceConfigViewModel> Devices { get; set; }
        public ObservableCollection<BarcodeReaderConfigViewModel> BarcodeReaders { get; set; }
        public ObservableCollection<AnnotationGroupViewModel> AnnotationGroups { get; set; }
        /// <summary>
        /// The same collection instance is handed to every HDA and database sync task during Load,
        /// so resources added or removed here are seen by those tasks without any copying.
        /// </summary>
        public ObservableCollection<DatabaseResourceViewModel> DataBaseResources { get; set; }
        public ObservableCollection<HDATaskConfigViewModel> HDATasks { get; set; }
        public ObservableCollection<DataSyncConfigViewModel> DatabaseSyncTasks { get; set; }
        public ObservableCollection<WebHookTaskConfigViewModel> WebHookTasks { get; set; }
        public ObservableCollection<MiniBoardConfigViewModel> MiniBoards { get; set; }
        public ObservableCollection<DictionaryItemViewModel> DictionaryItems { get; set; }
        /// <summary>
        /// Holds clones of the model's alarm codes, not the model's own objects; the items are cast
        /// to ObservableObject wherever their edit flags or errors are read.
        /// </summary>
        public ObservableCollection<AlarmCodeModel> AlarmCodes { get; set; }
        public ObservableCollection<DataTransmitItemConfigViewModel> DataTransmitItems { get; set; }

        public ObservableCollection<RobotConfigViewModel> Robots { get; set; }
        public ObservableCollection<AccountGroupViewModel> AccountGroups { get; set; }
        public ObservableCollection<AccountViewModel> AccountInfos { get; set; }

        /// <summary>
        /// Rebuilds every collection as a new instance from the matching list of deviceCfg and
        /// keeps deviceCfg as Model for Save; if any source list is null, the LINQ Select throws
        /// ArgumentNullException.
        /// </summary>
        public void Load(DeviceCfg deviceCfg)
        {
            Model = deviceCfg;
            ProjectInfo = ProjectInfoViewModel.Create(Model.ProjectInfo);
            AnnotationGroups = new ObservableCollection<AnnotationGroupViewModel>(deviceCfg.AnnotationGroups.Select(t =>
            {
                return AnnotationGroupViewModel.Create(t);
            }));
            // Must be built before the HDA and sync loops further down, which hand this collection
            // to their tasks.
            DataBaseResources= new ObservableCollection<DatabaseResourceViewModel>(deviceCfg.DataBaseResources.Select(t =>
            {
                return DatabaseResourceViewModel.Create(t);
            }));
            Devices = new ObservableCollection<DeviceConfigViewModel>(deviceCfg.Devices.Select(t =>
            {
                return DeviceConfigViewModel.Create(t);
            }));
            BarcodeReaders = new ObservableCollection<BarcodeReaderConfigViewModel>(deviceCfg.BarcodeReaders.Select(t =>
            {
                // Barcode readers and mini boards receive this view model as well as their config,
                // which gives them access to the parent's collections.
                return BarcodeReaderConfigViewModel.Create(this,t);
            }));
            
           

            HDATasks = new ObservableCollection<HDATaskConfigViewModel>(deviceCfg.HDATasks.Select(t =>
            {
                return HDATaskConfigViewModel.Create(t);
            }));

            WebHookTasks = new ObservableCollection<WebHookTaskConfigViewModel>(deviceCfg.WebHookTasks.Select(t =>
            {
                return WebHookTaskConfigViewModel.Create(t);
            }));


            AccountGroups = new ObservableCollection<AccountGroupViewModel>(deviceCfg.AccountGroups.Select(t =>
            {
                return AccountGroupViewModel.Create(t);
            }));

            AccountInfos = new ObservableCollection<AccountViewModel>(deviceCfg.AccountInfos.Select(t =>
            {
                return AccountViewModel.Create(t);
            }));

            // After the HDA tasks are wrapped, each one gets the shared resource collection and
            // has both flags cleared, so freshly loaded items do not show up as new or changed.
            foreach (var add in HDATasks)
            {
                add.DataBaseResource = DataBaseResources;
                add.IsNewItem = false;
                add.IsModified = false;
            }

            // The model property is spelled DatabseSyncTasks; this collection is its counterpart
            // and gets the same resource and flag treatment as the HDA tasks.
            DatabaseSyncTasks = new ObservableCollection<DataSyncConfigViewModel>(deviceCfg.DatabseSyncTasks.Select(t =>
            {
                return DataSyncConfigViewModel.Create(t);
            }));
            foreach (var add in DatabaseSyncTasks)
            {
                add.DataBaseResource = DataBaseResources;
                add.IsNewItem = false;
                add.IsModified = false;
            }
            DictionaryItems = new ObservableCollection<DictionaryItemViewModel>(deviceCfg.DictionaryItems.Select(t =>
            {
                return DictionaryItemViewModel.Create(t);
            }));
            AlarmCodes = new ObservableCollection<AlarmCodeModel>(deviceCfg.AlarmCodes.Select(t =>
            {
                // Cloning keeps grid edits away from the model's alarm objects until Save clones
                // them back.
                return t.Clone();
            }));

            foreach (var add in this.AlarmCodes)
            {
                // The cast assumes every AlarmCodeModel derives from ObservableObject; any other
                // type throws InvalidCastException here.
                var mod = (ObservableObject)add;
                mod.IsNewItem = false;
                mod.IsModified = false;
            }

            // The list of transmit channel types is described once and then shared by every
            // transmit item, instead of being computed per item.
            var commList = DataTransmitTask.DataTransmitComms;
            var distributeCommInfo = DeviceHelper.GetTypeDesc(commList).ToList();
            DataTransmitItems = new ObservableCollection<DataTransmitItemConfigViewModel>(deviceCfg.DataTransmitItems.Select(t =>
              {
                  return DataTransmitItemConfigViewModel.Create(t, distributeCommInfo);
              }));
            Robots = new ObservableCollection<RobotConfigViewModel>(deviceCfg.Robots.Select(t =>
              {
                  return RobotConfigViewModel.Create( t);
              }));

            MiniBoards = new ObservableCollection<MiniBoardConfigViewModel>(deviceCfg.MiniBoards.Select(t =>
            {
                return MiniBoardConfigViewModel.Create(this, t);
            }));
        }
        /// <summary>
        /// Checks only items that are enabled and not deleted: first each item's Error in list
        /// order, then duplicate DeviceIDs. Because disabled items are left out, a disabled device
        /// may reuse an enabled device's ID. For example, two enabled devices with ID 3 under
        /// groupName "设备" give "设备【3】,ID分配重复".
        /// </summary>
        public string DeviceConfigCheck(IEnumerable<BaseDeviceConfigViewModel> configs,string groupName="")
        {
            var ls = configs.Where(t => !t.IsDeleted && t.IsEnable).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return  groupName+"【" + config.DeviceID + "】,有错误:" + err;
                }
            }


            //检查ID分配是否重复
            var dup = ls.ToLookup(t => t.DeviceID).FirstOrDefault(t => t.Count() > 1);
            // ToLookup keeps the groups in the order their keys first appear, so the reported
            // duplicate is the earliest one in the list; FirstOrDefault gives null when no key
            // repeats.
            if (dup!=null)
            {
                return groupName+"【" + dup.Key + "】,ID分配重复";
            }
            return null;

        }

        /// <summary>
        /// Walks the non-deleted groups, whatever their IsEnable value, in order. For each group it
        /// checks the group's own Error first and then the group's annotations through
        /// AnntationCheck, and it stops at the first group that yields a message.
        /// </summary>
        public string AnnotationGroupsCheck(IEnumerable<AnnotationGroupViewModel> annotationGroups)
        {
            var ls = annotationGroups.Where(t => !t.IsDeleted).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "注释组【" + config.GroupName + "】,有错误:" + err;
                }

                // The group label built here becomes the prefix of every message that
                // AnntationCheck and ExpressionCheck return for this group.
                var rst = AnntationCheck(config.RegAnnotations, "注释组【" + config.GroupName + "】");

                if (!string.IsNullOrEmpty(rst))
                {
                    return rst;
                }

            }

            return null;
        }
        /// <summary>
        /// Validates one group's non-deleted annotations in four stages, each of which can stop
        /// early: unique Variable names, unique register names among IO annotations, Memory-kind
        /// expressions, and event-trigger expressions together with their write-back targets.
        /// </summary>
        public string AnntationCheck(IEnumerable<RegAnnotationExViewModel> regAnnotations,string groupName)
        {
            var ls = regAnnotations.Where(t => !t.IsDeleted).ToList();
            var repvar = ls.ToLookup(t => t.Variable).Where(t => t.Count() > 1).FirstOrDefault();
            //前台变量是否有重复
            if (repvar != null)
            {
                return groupName + " 中的变量【" + repvar.Key + "】,重复定义";
            }
            //前台的寄存器映射地址 是否有重复
            var reprealvar = ls.Where(t=>t.RegKind==RegKind.IO && !string.IsNullOrEmpty(t.RegName)).ToLookup(t => t.RegName).Where(t => t.Count() > 1).FirstOrDefault();
            if (reprealvar != null)
            {
                return groupName + " 中的寄存器【" + reprealvar.Key + "】,重复分配";
            }


            // Each annotation is indexed under both its Variable and its RegName, so an expression
            // may refer to either. When a key repeats, the later annotation in list order replaces
            // the earlier one.
            var annDic = new Dictionary<string, RegAnnotationExViewModel>();
            //检查重复
            foreach (var item in ls)
            {
                //申明属性
                if (!string.IsNullOrEmpty(item.Variable))
                {
                    annDic[item.Variable] = item;
                }
                if (!string.IsNullOrEmpty(item.RegName))
                {
                    annDic[item.RegName] = item;

                }
            }
            foreach (var ann in ls)
            {
                // Only Memory-kind annotations carry a conversion expression that gets checked; IO
                // annotations skip this step even if their Expression is set.
                if (ann.RegKind == RegKind.Memnory && !string.IsNullOrEmpty(ann.Expression)) //表达式转换
                {
                    var rst = ExpressionCheck(groupName, annDic, ann, ann.Expression, "在表达式转换");
                    if (!string.IsNullOrEmpty(rst))
                    {
                        return rst;
                    }
                }
                // This covers the event trigger models (ChangedEvent up to, but not including,
                // ChangedAlarm), and only when they execute an expression. Only those carry an
                // expression and a write-back target.
                if (ann.TriggerModel >= Machine.AlarmConfig.TriggerModel.ChangedEvent && ann.TriggerModel < Machine.AlarmConfig.TriggerModel.ChangedAlarm && ann.TriggerParameter.EventExcuteType == EventExcuteType.Expression)
                {
                    //事件触表达式
                    var rst2 = ExpressionCheck(groupName, annDic, ann, ann.TriggerParameter.Expression, "事件触发表达式");
                    if (!string.IsNullOrEmpty(rst2))
                    {
                        return rst2;
                    }
                    // The write-back target must be the Variable or RegName of an annotation in
                    // the same group. A null WriteBack fails too, and in that case the message
                    // shows empty brackets.
                    if (ann.TriggerParameter.WriteBack == null || !annDic.ContainsKey(ann.TriggerParameter.WriteBack))
                    {
                        return ann.RegName + ",在事件触发表达式中,回写地址 【" + ann.TriggerParameter.WriteBack + "】,不存在";
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Stops at the first non-deleted resource whose Error is set, then looks for repeated
        /// ResourceName values among all non-deleted resources. Enabled state plays no part here.
        /// </summary>
        public string DataBaseResourcesCheck(IEnumerable<DatabaseResourceViewModel> databaseResources)
        {
            var ls = databaseResources.Where(t => !t.IsDeleted).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    // The error text takes its name from DataBaseConfig.ResourceName, while the
                    // duplicate check below groups by the view model's ResourceName.
                    return "数据库资源【" + config.DataBaseConfig.ResourceName + "】,有错误:" + err;
                }

            }
            //资源名称重复 检查
            var dup = ls.ToLookup(t => t.ResourceName).FirstOrDefault(t => t.Count() > 1);
            if (dup != null)
            {
                return "数据库资源,资源名称【" + dup.Key + "】,重复定义";
            }

            return null;
        }
        /// <summary>
        /// Only each non-deleted item's own Error is checked; dictionary names are not compared for
        /// duplicates here.
        /// </summary>
        public string DataDicCheck(IEnumerable<DictionaryItemViewModel> dictionaryItems)
        {
            var ls = dictionaryItems.Where(t => !t.IsDeleted).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "数据字典【" + config.DictionaryName + "】,有错误:" + err;
                }

            }
            return null;
        }

        /// <summary>
        /// Unlike the other validators, this one reports every duplicate at once after checking
        /// per-item errors. Items are grouped by the text AlarmType + "." + AlarmCode, so type 2
        /// with code 15 appearing three times adds the line "2.15 重复 3 次".
        /// </summary>
        public string AlarmCodeCheck(IEnumerable<AlarmCodeModel> alarmCodes)
        {
            var ls = alarmCodes.Where(t => !((ObservableObject)t).IsDeleted).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = ((ObservableObject)config).Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "报警码【" + config.AlarmType + "."+ config.AlarmCode + "】,有错误:" + err;
                }

            }

            // rst is a lazy query over the lookup; both Count() and the Select below run it again,
            // which is harmless because the lookup is already materialized.
            var rst = ls.ToLookup(t => t.AlarmType + "." + t.AlarmCode).Where(t => t.Count() > 1);
            if (rst.Count() > 0)
            {
                return $"报警码,重复\r\n" + String.Join("\r\n", rst.Select(t => $"{t.Key} 重复 {t.Count()} 次"));
            }
            return null;
        }

        /// <summary>
        /// Works on enabled, non-deleted transmit items. It checks per-item errors, then unique
        /// task names, then that no serial port and no TCP server local port is used more than once
        /// across the source and destination ends of all those items.
        /// </summary>
        public string DataTransmitConfigCheck(IEnumerable<DataTransmitItemConfigViewModel> configs)
        {
            var ls = configs.Where(t => !t.IsDeleted && t.IsEnable).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "转发任务【" + config.TransmitTask + "】,有错误:" + err;
                }

            }
            //资源名称重复 检查
            var dup = ls.ToLookup(t => t.TransmitTask).Where(t => t.Count() > 1).FirstOrDefault();
            if (dup!=null)
            {
                return "转发任务,任务名称【" + dup.Key + "】,重复定义";
            }



            //源目标
            var srCom = ls.Where(t => t.SrcChannel == typeof(SerialComm).FullName).Select(t => t.SrcComInfo).ToList();
            // Channels are matched by the full type name string of SerialComm, so only items whose
            // channel text equals that name are collected.
            var dstCom = ls.Where(t => t.DstChannel ==typeof( SerialComm).FullName).Select(t => t.DstComInfo).ToList();

            // Source and destination infos are pooled before grouping. A port counts twice whether
            // two tasks share it or one task uses it at both ends; for example, task A reading
            // COM1 and task B writing COM1 give a conflict on COM1. OfType drops any info that is
            // not a SerialTransmitComViewModel, and that includes nulls.
            var allCom = srCom.Concat(dstCom)
                .OfType<SerialTransmitComViewModel>()
                .ToList()
                .ToLookup(t => t.PortName)
                .Where(t => t.Count() > 1)
                .FirstOrDefault();
            /// 重复串口

            if (allCom != null)
            {
                return "转发任务,在多个任务中同时使用了串口【" + allCom.Key + "】,这会导致端口冲突影响数据转发";
            }

            //源目标
            var srCom2 = ls.Where(t => t.SrcChannel == typeof(TcpServer).FullName).Select(t => t.SrcComInfo).ToList();
            var dstCom2 = ls.Where(t => t.DstChannel == typeof(TcpServer).FullName).Select(t => t.DstComInfo).ToList();

            // The same pooling applies to TCP servers, grouped by LocalPort. For example, two
            // tasks listening on 502 report 502 as a conflict.
            var allCom2 = srCom2.Concat(dstCom2)
                .OfType<TcpServerTransmitComViewModel>()
                .ToList()
                .ToLookup(t => t.LocalPort)
                .Where(t => t.Count() > 1)
                .FirstOrDefault();
            /// 重复Tcp服务端口

            if (allCom2 != null)
            {
                return $"转发任务,在多个任务中同时使用了Tcp服务端口【{allCom2.Key}】,这会导致端口冲突影响数据转发";
            }

            return null;
        }

        public string TriggerTaskConfigCheck(IEnumerable<TriggerTaskConfigViewModel> configs, string groupName = null)
        {
            // index is the 1-based position of a task among the enabled, non-deleted tasks and
            // goes up for every task, so messages point at that filtered position. The
            // annotation-group dictionary built next is keyed by ID and throws ArgumentException
            // if two groups, including deleted ones, share an ID.
            int index = 1;
            //注释组
            var annDic = this.AnnotationGroups.ToDictionary(t => t.ID);
            //为每个设备 单位创建 地址字典
            var devRestrcX = new Dictionary<string, Dictionary<string, RegInfo>>();
            // Filtering happens once, so the device check, the error check and the name check
            // below all see the same tasks.
            var ls = configs.Where(t => !t.IsDeleted && t.IsEnable).ToList();

            //检查task 配置的设备是否存在  配置的触发点在这个设备上是否存在
            foreach (var rstrc in ls)
            {
                if (rstrc is TriggerTaskConfigViewModel triggerTaskViewModel)
                {
                    // Only register-triggered tasks get checked for a device and a variable; tasks
                    // with other trigger models skip straight to index++.
                    if (triggerTaskViewModel.TriggerConfig.TriggerModel == Machine.TriggerTask.TriggerModel.Reg)
                    {

                        var vm = Devices.FirstOrDefault(t => t.DeviceID == triggerTaskViewModel.MachineId);
                        if (vm == null)
                        {
                            return $"{groupName} 在第 {index} 行,不存在设备:{ triggerTaskViewModel.MachineId}";
                        }
                        // Register maps are cached per Protocol + "_" + ListenReg, so devices
                        // sharing both values reuse one map. For example, two devices with
                        // protocol P and listen register R both use the key "P_R".
                        var key = vm.Protocol + "_" + vm.ListenReg;
                        if (!devRestrcX.TryGetValue(key, out var restrc))
                        {
                            // GetDeviceRegs builds the variable map from the annotation groups and
                            // reports the loaded driver through device; a null device ends the
                            // check with a driver-load message right away.
                            restrc = LinkRegViewModel.GetDeviceRegs(annDic, vm, out var device);
                            devRestrcX[key] = restrc;
                            if (device == null)
                            {
                                return $"{groupName} 在第 {index} 行,设备ID 【{triggerTaskViewModel.TriggerConfig.MachineId}】,驱动 【{vm.Protocol}】加载失败";
                            }
                        }

                        //检查地址是否存在
                        if (!restrc.ContainsKey(triggerTaskViewModel.TriggerConfig.TriggerRegInfo.Variable))
                        {
                            return $"{groupName} 在第 {index} 行,设备ID 【{triggerTaskViewModel.TriggerConfig.MachineId}】,没有找到变量 【{triggerTaskViewModel.TriggerConfig.TriggerRegInfo.Variable}】";
                        }

                    }
                }
                index++;
            }

            // Per-task Error values are checked only after every task has passed the device and
            // variable checks, so device problems are reported first.
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "同步任务【" + config.TaskName + "】,有错误:" + err;
                }

            }
            //资源名称重复 检查
            var dup = ls.ToLookup(t => t.TaskName).FirstOrDefault(t => t.Count() > 1);
            // Task names must be unique among the enabled, non-deleted tasks of the collection
            // passed in; tasks in different collections may share a name.
            if (dup != null)
            {
                return "同步任务,任务名称【" + dup.Key + "】,重复定义";
            }
            return null;
        }

        /// <summary>
        /// Per-item errors come from the argument, but the name duplicate check reads this.Robots,
        /// again only enabled and non-deleted robots; Check passes Robots, so both refer to the
        /// same collection there.
        /// </summary>
        public string RobotConfigCheck(IEnumerable<RobotConfigViewModel> robotItems)
        {
            var ls = robotItems.Where(t => !t.IsDeleted).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "消息机器人【" + config.RobotName + "】,有错误:" + err;
                }

            }
            //资源名称重复 检查
            var dup = this.Robots.Where(t=>!t.IsDeleted && t.IsEnable).ToList().ToLookup(t => t.RobotName).FirstOrDefault(t => t.Count() > 1);
            if (dup != null)
            {
                return "【" + dup.Key + "】,Name分配重复";
            }
            return null;
        }

        /// <summary>
        /// Check passes account groups and accounts as one sequence, so a group and an account with
        /// the same Name conflict, as the message states. Only enabled entries take part in the
        /// name check, while errors are checked on every non-deleted entry.
        /// </summary>
        public string AccountConfigCheck(IEnumerable<BaseAccountViewModel> accounts)
        {

            var ls = accounts.Where(t => !t.IsDeleted).ToList();
            foreach (var config in ls)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "账户配置中【" + config.Name + "】,有错误:" + err;
                }

            }
            var dup = ls.Where(t => !t.IsDeleted && t.IsEnable).ToList().ToLookup(t => t.Name).FirstOrDefault(t => t.Count() > 1);
            if (dup != null)
            {
                return "【" + dup.Key + "】,Name分配重复,名称在用户和用户组中均不能重复";
            }
            return null;
        }

        /// <summary>
        /// Runs three stages: per-board errors on all non-deleted boards, unique BoardID among
        /// enabled boards, and unique item Key inside each enabled board. Keys are compared only
        /// within one board, so two boards may use the same key.
        /// </summary>
        public string MiniBoardCheck(IEnumerable<MiniBoardConfigViewModel> boards)
        {
            var boards2 = boards.Where(t => !t.IsDeleted).ToList();
            foreach (var config in boards2)
            {
                //检查 错误信息
                var err = config.Error;
                if (!String.IsNullOrEmpty(err))
                {
                    return "简易看板【" + config.BoardID + "】,有错误:" + err;
                }

            }

            var ls =boards2.Where(t => !t.IsDeleted && t.IsEnable).ToList();
            var dup = ls.ToLookup(t => t.BoardID).FirstOrDefault(t => t.Count() > 1);
            if (dup != null)
            {
                return "【" + dup.Key + "】,看板ID分配重复,看板ID不能重复";
            }

            foreach (var config in ls)
            {
                // Within a board, only enabled and non-deleted items are compared; a deleted item
                // may keep a key that a live item also uses.
                var keyDup = config.MiniBoardItems.Where(t => !t.IsDeleted && t.IsEnable).ToLookup(t=>t.Key).FirstOrDefault(t => t.Count() > 1);
                if (keyDup!=null)
                {
                    return "【" + config.BoardID + "】中,关联项Key有重复,重复的Key为【"+keyDup.Key+"】"; ;
                }
            }

            return null;
        }
        /// <summary>
        /// Runs the validators in a fixed order and returns the first message, so a device error
        /// hides any later alarm-code or account problem until it is fixed; null means all sections
        /// passed. Save does not call this, so callers validate before saving.
        /// </summary>
        public string Check()
        {
            var rst = this.DeviceConfigCheck(Devices, "设备");
            if (!string.IsNullOrEmpty(rst))
            {
                return rst;
            }

            // Barcode readers go through the same device validator with a different group label,
            // so their IDs are checked only among themselves and not against Devices.
            rst = this.DeviceConfigCheck(BarcodeReaders, "扫码枪");

            if (!string.IsNullOrEmpty(rst))
            {
                return rst;
            }
            var rst1 = this.AnnotationGroupsCheck(AnnotationGroups);
            if (!string.IsNullOrEmpty(rst1))
            {
                return rst1;
            }
            var rst99= DataBaseResourcesCheck(DataBaseResources);
            if (!string.IsNullOrEmpty(rst99))
            {
                return rst99;
            }
            var rst02= DataDicCheck(DictionaryItems);
            if (!string.IsNullOrEmpty(rst02))
            {
                return rst02;
            }
            var rst03 = AlarmCodeCheck(AlarmCodes);
            if (!string.IsNullOrEmpty(rst03))
            {
                return rst03;
            }
            // The three trigger-task collections are checked separately, each with its own label,
            // so task names are unique only within one collection.
            var rst04 = TriggerTaskConfigCheck(DatabaseSyncTasks,"同步任务");
            if (!string.IsNullOrEmpty(rst04))
            {
                return rst04;
            }
            var rst05 = TriggerTaskConfigCheck(HDATasks,"存储任务");
            if (!string.IsNullOrEmpty(rst05))
            {
                return rst05;
            }
            var rst06 = TriggerTaskConfigCheck(WebHookTasks, "WebHooks");
            if (!string.IsNullOrEmpty(rst06))
            {
                return rst06;
            }

            var rst07 = DataTransmitConfigCheck(DataTransmitItems);
            if (!string.IsNullOrEmpty(rst07))
            {
                return rst07;
            }

            var rst08 = RobotConfigCheck(Robots);
            if (!string.IsNullOrEmpty(rst08))
            {
                return rst08;
            }

            // Groups are listed before accounts, so per-item errors in groups are reported first.
            var users = this.AccountGroups.OfType<BaseAccountViewModel>().Concat(this.AccountInfos.OfType<BaseAccountViewModel>());
            var rst09 = AccountConfigCheck(users);
            if (!string.IsNullOrEmpty(rst09))
            {
                return rst09;
            }

            var rst10 = MiniBoardCheck(MiniBoards);
            if (!string.IsNullOrEmpty(rst10))
            {
                return rst10;
            }
            return null;

        }



        /// <summary>
        /// Parses the expression, requires every referenced variable to exist in annDic, checks any
        /// property path against RegInfo, and then evaluates the body with DynamicExpresso to catch
        /// syntax or type errors. An empty expression returns null. Any exception outside the inner
        /// evaluation, such as one thrown by CreateExpression, is caught by the outer handler and
        /// also ends in null.
        /// </summary>
        private static string ExpressionCheck(string groupName, Dictionary<string, RegAnnotationExViewModel> annDic, RegAnnotationExViewModel ann, string expressionStr, string checkItemName)
        {
            try
            {
                if (string.IsNullOrEmpty(expressionStr))
                {
                    return null;
                }

                var exps = RegExpression.CreateExpression(expressionStr);

                // Collects the matched annotation for each variable in order; the parameter loop
                // below picks each parameter's type from these annotations.
                List<RegAnnotationExViewModel> regannList = new List<RegAnnotationExViewModel>();
                //检查 变量是否存在 

                foreach (var regvar in exps.RegVariables)
                {
                    if (annDic.TryGetValue(regvar.Value.Name, out var reg))
                    {
                        ///带属性的 检查
                        if (!string.IsNullOrEmpty(regvar.Value.Property))
                        {
                            // The property text is resolved as a path on RegInfo by reflection; a
                            // null result means no such property exists, and the variable then
                            // fails.
                            var rstta2 = ReflectionHelper.GetPropertyInfoByPath(typeof(RegInfo), regvar.Value.Property);
                            if (rstta2 == null)
                            {
                                return $"{groupName} 中的寄存器【{ann.RegName}】,{checkItemName} 中变量 【{regvar.Value.Name}】的属性 【{regvar.Value.Property}】没有定义";
                            }
                            else
                            {
                                regannList.Add(reg);
                            }
                        }
                        else
                        {
                            regannList.Add(reg);
                        }
                    }
                    else
                    {
                        return $"{groupName} 中的寄存器【{ann.RegName}】,{checkItemName}中变量 【{regvar.Value.Name}】没有定义";
                    }
                }

                Interpreter interpreter = new Interpreter();
                List<Parameter> parameters = new List<Parameter>();

                foreach (var regvar in exps.RegVariables)
                {
                    // Every variable was already found in annDic under its own Variable or
                    // RegName, so First finds a match. p_String annotations become string
                    // parameters and all others become double, named by each RegVariables key.
                    if (regannList.First(t => t.Variable == regvar.Value.Name || t.RegName == regvar.Value.Name).ViewType == RegViewType.p_String)
                    {
                        parameters.Add(new Parameter(regvar.Key, typeof(string), null));
                    }
                    else
                    {
                        parameters.Add(new Parameter(regvar.Key, typeof(double), null));
                    }

                }

                try
                {
                    //检查公式是否有问题
                    interpreter.Eval(exps.ExpressionBody, parameters.ToArray());
                }
                catch (Exception exx)
                {
                    // This message names the annotation by Variable, while the messages from the
                    // variable checks above name it by RegName.
                    return $"{groupName} 中的变量【{ann.Variable}】,{checkItemName} 【{exps.ExpressionBody}】有错误 {exx.Message}";
                }
            }
            catch (Exception)
            {

            }
            return null;



        }
        /// <returns>true成功,false错误</returns>
        public bool Save(out string msg)
        {
            // Writes every section back into Model, dropping items marked deleted, and clears
            // IsModified and IsNewItem on each item, deleted ones included. The model's lists are
            // replaced, not merged. The return value and msg come from Model.Save after all
            // sections are copied.
            Model.ProjectInfo = (ProjectInfo)ProjectInfo;

            Model.Devices = Devices.Where(t => !t.IsDeleted).Select(t => (DeviceConfig)t).ToList();
            foreach (var add in Devices)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }

            Model.BarcodeReaders = BarcodeReaders.Where(t => !t.IsDeleted).Select(t => (BarcodeReaderConfig)t).ToList();
            foreach (var add in BarcodeReaders)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }

            Model.AnnotationGroups = AnnotationGroups.Where(t=>!t.IsDeleted).Select(t => (AnnotationGroup)t).ToList();
            foreach (var annotationGroup in AnnotationGroups)
            {
                // Only non-deleted annotations get their flags cleared here, while the groups
                // themselves are cleared whether or not they are deleted.
                foreach (var add in annotationGroup.RegAnnotations.Where(t=>!t.IsDeleted).ToList())
                {
                    add.IsModified = false;
                    add.IsNewItem = false;
                }
                annotationGroup.IsModified = false;
                annotationGroup.IsNewItem = false;
            }

            Model.DataBaseResources = DataBaseResources.Where(t=>!t.IsDeleted).Select(t => (DataBaseResource)t).ToList();
            foreach (var add in DataBaseResources)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }

            Model.HDATasks = HDATasks.Where(t => !t.IsDeleted).Select(t => (HDATaskConfig)t).ToList();
            foreach (var add in HDATasks)
            {
                add.IsModified = false;
                add.IsNewItem = false;
                // HDA Mapping entries are reached through .Value, so that mapping is a keyed
                // collection, while the sync and WebHook mappings below are plain sequences.
                foreach (var val in add.Mapping)
                {
                    val.Value.IsModified = false;
                    val.Value.IsNewItem = false;
                }
            }

            Model.DatabseSyncTasks = DatabaseSyncTasks.Where(t => !t.IsDeleted).Select(t => (DataSyncConfig)t).ToList();
            foreach (var item in DatabaseSyncTasks)
            {
                item.IsModified = false;
                item.IsNewItem = false;
                foreach (var add in item.Mapping)
                {
                    add.IsModified = false;
                    add.IsNewItem = false;
                }
            }

            Model.WebHookTasks = WebHookTasks.Where(t => !t.IsDeleted).Select(t => (WebHookTaskConfig)t).ToList();
            foreach (var item in WebHookTasks)
            {
                item.IsModified = false;
                item.IsNewItem = false;
                foreach (var add in item.Mapping)
                {
                    add.IsModified = false;
                    add.IsNewItem = false;
                }
            }


            Model.DictionaryItems = DictionaryItems.Where(t => !t.IsDeleted).Select(t => (DictionaryItem)t).ToList();
            foreach (var add in DictionaryItems)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }

            // Alarm codes are cloned on the way back too, so the model and the editing collection
            // never share alarm objects.
            Model.AlarmCodes = AlarmCodes.Where(t=>!((ObservableObject)t).IsDeleted).Select(t => t.Clone()).ToList();

            foreach (var add in this.AlarmCodes)
            {
                var mod = (ObservableObject)add;
                mod.IsNewItem = false;
                mod.IsModified = false;
            }

            Model.DataTransmitItems = DataTransmitItems.Where(t=>!t.IsDeleted).Select(t => (DataTransmitItemConfig)t).ToList();
            foreach (var add in DataTransmitItems)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }


            Model.Robots = Robots.Where(t => !t.IsDeleted).Select(t => (RobotConfig)t).ToList();
            foreach (var add in Robots)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }

            // Account groups are built field by field instead of through a conversion; AccountIDs
            // stores each member account's Name, not its ID.
            Model.AccountGroups = AccountGroups.Where(t => !t.IsDeleted).Select(t =>
             {
                 var add2 = new AccountGroupConfig() { ID = t.ID, IsEnable = t.IsEnable, Name = t.Name, Desc = t.Desc, 
                     AccountIDs = t.Accounts.Select(p => p.Name).ToList() };

                 return add2;
             }).ToList();
            foreach (var add in AccountGroups)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }

            // Only the listed fields reach AccountInfoConfig; any other account view-model state
            // is not saved.
            Model.AccountInfos = AccountInfos.Where(t => !t.IsDeleted).Select(t =>
            {
                return new AccountInfoConfig()
                {
                    ID = t.ID,
                    IsEnable = t.IsEnable,                    
                    Desc = t.Desc,
                    DingDingID = t.DingDingID,
                    FeiShuID = t.FeiShuID,
                    Name = t.Name, WxID = t.WxID
                };
            }).ToList();
            foreach (var add in AccountInfos)
            {
                add.IsModified = false;
                add.IsNewItem = false;
            }

            Model.MiniBoards = MiniBoards.Where(t => !t.IsDeleted).Select(t => (MiniBoardConfig)t).ToList();
            foreach (var add in MiniBoards)
            {
                foreach(var add2 in add.MiniBoardItems)
                {
                    add2.IsModified = false;
                    add2.IsNewItem = false;
                }
                add.IsModified = false;
                add.IsNewItem = false;
            }
            // msg is filled only from Model.Save, so the in-memory flags are already cleared even
            // when the model's save reports failure.
            var rst = Model.Save(out var msg2);
            msg = msg2;
            return rst;
        }

        /// <summary>
        /// Empties the collections in place, so the instances and anything bound to them stay the
        /// same, and Model is left untouched. Each group's annotation list is cleared before the
        /// groups themselves.
        /// </summary>
        public void Clear()
        {
            Devices.Clear();
            BarcodeReaders.Clear();
            foreach (var add in AnnotationGroups)
            {
                add.RegAnnotations.Clear();
            }
            AnnotationGroups.Clear();
            DataBaseResources.Clear();
            HDATasks.Clear();
            DatabaseSyncTasks.Clear();
            WebHookTasks.Clear();
            DictionaryItems.Clear();
            AlarmCodes.Clear();
            DataTransmitItems.Clear();
            Robots.Clear();
            AccountGroups.Clear();
            AccountInfos.Clear();
        }
    }
}
