/*
 * Serves the server-inspection feature over RPC. It keeps inspection tasks, their links to message
 * robots and to notified users or groups, and inspection logs in the global database, and sends
 * reports grouped by robot. Start must run first, because it fetches the MachineServer instance
 * and binds the tables that the query, relation and notify methods read. A task's RelationRobot
 * and NotifyUser hold comma-separated names, while the relation table holds one row per name.
 * CheckRobotAndUser turns the text into rows and marks names it cannot find; UpdateRelationInfo
 * turns the rows back into text. SendNotify reads the rows to decide which robot reports each
 * finished task.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Helper.WebHelper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace SCADA_DAQ.Plugin.Machine.ServerInspection
{
    /// <summary>
    /// 巡检服务
    /// </summary>
    [DisplayName("巡检服务")]
    public class InspectionServer : BaseService<InspectionServerConfig>
    {
        /// <summary>
        /// Set in Start from MachineServer.GetInstance(). The name checks, the account and robot
        /// lists and SendNotify all look names up through it.
        /// </summary>
        MachineServer MachineServer { get; set; }
        public InspectionServer(InspectionServerConfig config) : base(config)
        {
        }

        /// <summary>
        /// Calls base.Start first, then binds the tables keyed on ID, then registers this instance
        /// with RpcService. The table fields stay null until this has run, and the method always
        /// returns true.
        /// </summary>
        public override bool Start()
        {
            base.Start();
            this.MachineServer = MachineServer.GetInstance();
            this.Inspection_Relation_Table = this.AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", nameof(SVR_Inspection_Relation));
            this.SVR_Inspection_Table = this.AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "SVR_Inspection");
            this.SVR_InspectionLog = this.AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", nameof(SVR_InspectionLog));
            this.SVR_Inspection_Relation = this.AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", nameof(SVR_Inspection_Relation));
            RpcService.GetInstance().Regiseter(this);
            return true;
        }
        /// <summary>
        /// Unregisters from RpcService before the base service stops, which reverses the order used
        /// in Start.
        /// </summary>
        public override bool Stop()
        {
            RpcService.GetInstance().UnRegister(this);
            return base.Stop();
        }

        /// <summary>
        /// Table handles bound in Start. Relation reads and the per-task relation delete go through
        /// Inspection_Relation_Table.
        /// </summary>
        BaseTable Inspection_Relation_Table;
        BaseTable SVR_Inspection_Table;
        BaseTable SVR_InspectionLog;
        BaseTable SVR_Inspection_Relation;

        public CommonQueryPage GetSVRInspectionTaskQueryPage()
        {
            SVRInspectionTask demo = new SVRInspectionTask() { ServerUrl = "http://ip:port" };
            var pageInfo = CommonQueryPage.CreatePage<SVRInspectionTaskQuery, SVRInspectionTask>(null, demo);
            pageInfo.PageConfig.PageTitle = "巡检任务";
            pageInfo.PageConfig.CanAddNew = true;
            pageInfo.PageConfig.CanDelete = true;
            pageInfo.PageConfig.CanEdit = true;
            pageInfo.PageConfig.CanImport = true;
            return pageInfo;
        }
        public RpcResponse<QueryResult<SVRInspectionTask>> GetSVRInspectionTask(SVRInspectionTaskQuery query)
        {
            // Points the query at the task table before running it, so callers need not set
            // SourceTable.
            query.SourceTable = this.SVR_Inspection_Table;
            var data = query.GetQueryResult<SVRInspectionTask>();
            return data.Result;
        }
        /// <summary>
        /// Returns an ExecuteResult failure, the Insert result or the Update result, which is why
        /// the return type is object.
        /// </summary>
        public object EditSVRInspectionTask(SVRInspectionTask inspectionTask)
        {
            // A non-empty Error from the task's own validation stops the save before any database
            // call.
            string msg = inspectionTask.Error;
            if (!string.IsNullOrEmpty(msg))
            {
                return new ExecuteResult { IsSucceed = false, ErrorMessage = msg };
            }
            // ID 0 marks a task that was never stored, so it is inserted and the database supplies
            // the ID.
            if (inspectionTask.ID == 0)
            {
                return this.AppRuntime.RuntimeInfo.GlobalDB.Insert(inspectionTask, null, null, "ID");
            }
            // Only these six columns are written on edit; NotifyUser and RelationRobot keep their
            // stored values and change only through the relation methods.
            return this.AppRuntime.RuntimeInfo.GlobalDB.Update(new List<SVRInspectionTask> { inspectionTask }, t => new
            {
                t.IsEnable,
                t.TaskName,
                t.ServerName,
                t.ServerType,
                t.ServerUrl,
                t.InspectionParameter,
            }, null, "ID");
        }
        public RpcResponse<bool> DeleteSVRInspectionTask(List<SVRInspectionTask> inspectionTasks)
        {
            // Deletes the tasks by ID, then every relation row whose InspectionID is one of those
            // IDs. The result reflects only the task delete, so true means at least one task row
            // was removed; the bool converts implicitly to the response.
            int count = (AppRuntime.RuntimeInfo.GlobalDB as BaseDB).BatchDelete<SVRInspectionTask>(inspectionTasks, t => new { t.ID }, null);
            var tasksID = inspectionTasks.Select(t => (object)t.ID);

            //删除有关联的任务
            (AppRuntime.RuntimeInfo.GlobalDB as BaseDB).BatchDelete(tasksID, nameof(SVR_Inspection_Relation), "InspectionID");

            return count > 0;
        }
        /// <summary>
        /// Bulk path for task lists. It writes each task, normalizes the robot and user text,
        /// inserts one relation row per name and then stores the normalized text. msg is always
        /// returned empty, and IsSucceed and Data are true whenever no exception escapes.
        /// </summary>
        public RpcResponse<bool> AddOrUpdateSVRInspectionTask(List<SVRInspectionTask> inspectionTasks, out string msg)
        {
            RpcResponse<bool> result = new RpcResponse<bool>();
            msg = string.Empty;
            object outID = null;
            foreach (var item in inspectionTasks)
            {
                (AppRuntime.RuntimeInfo.GlobalDB as BaseDB).Insert(out outID, item, null, null, "ID");
                // A new task's relations and the update below key on the new row's ID.
                if (item.ID == 0)
                {
                    item.ID = Convert.ToInt64(outID);
                }
            }

            // Must follow the ID assignment above, because each relation copies task.ID.
            // noRelationStrList is not used here, so unknown names are only marked with -未验证 in
            // the text.
            CheckRobotAndUser(inspectionTasks, out var relations, out var noRelationStrList);
            //添加关联任务
            this.AppRuntime.RuntimeInfo.GlobalDB.Insert<SVRInspectionRelation>(relations, null, null, "ID");
            // Only the two rewritten text columns are updated.
            this.AppRuntime.RuntimeInfo.GlobalDB.Update(inspectionTasks, t => new
            {
                t.NotifyUser,
                t.RelationRobot,
            }, null, "ID");
            result.IsSucceed = true;
            result.Data = true;
            result.Message = msg;
            return result;
        }

        /// <summary>
        /// Rechecks every stored task against the current robots and accounts. It rebuilds the text
        /// columns and relations, writes the relations only when a rebuilt one is missing, updates
        /// all tasks and reports unknown names. Unknown names leave IsSucceed true and only fill
        /// ErrorMessage. Only an exception makes IsSucceed false, and in that case the message is
        /// logged but not returned.
        /// </summary>
        public ExecuteResult ValidateTasks()
        {
            ExecuteResult result = new ExecuteResult();
            result.IsSucceed = true;
            try
            {
                BaseDB db = this.AppRuntime.RuntimeInfo.GlobalDB as BaseDB;
                List<SVRInspectionTask> inspectionTasks = db.GetData<SVRInspectionTask>(null);
                CheckRobotAndUser(inspectionTasks, out var relations, out var noRelationStrList);
                // Collects each task's stored User, Group and robot relation rows for the
                // comparison below.
                List<SVRInspectionRelation> allRelations = new List<SVRInspectionRelation>();
                foreach (var task in inspectionTasks)
                {
                    var list = GetSVRInspectionRelation(task);
                    allRelations.AddRange(list.Data);
                    allRelations.AddRange(GetSVRInspectionRobot(task).Data);
                }
                // Relations are written again only when some rebuilt relation has no match by
                // InspectionID and ResName among the stored robot, user and group relations.
                if (relations.Where(t => !allRelations.Any(q => q.InspectionID == t.InspectionID && q.ResName == t.ResName)).ToList().Count > 0)
                {
                    // A relation already stored keeps its ID, so it is updated rather than inserted twice.
                    relations.ForEach(t => t.ID = allRelations.FirstOrDefault(q => q.InspectionID == t.InspectionID && q.ResName == t.ResName)?.ID ?? t.ID);
                    //添加关联任务
                    db.BatchUpdateOrInsert(relations, t => t.ID, null, null);
                }

                //更新巡检任务
                db.BatchUpdateOrInsert(inspectionTasks, t => t.ID, null, t => new { t.NotifyUser, t.RelationRobot });

                if (noRelationStrList.Count > 0)
                {
                    // Duplicates collapse through ToLookup and the rest are sorted before joining.
                    // A robot B missing for two tasks is therefore listed once, as 机器人-B.
                    string errorInfo = "请补充数据：" + string.Join(",", noRelationStrList.ToLookup(t => t).Select(t => t.Key).OrderBy(t => t));
                    result.ErrorMessage = errorInfo;
                    this.Log.Warn(errorInfo);
                }
                else
                {
                    this.Log.Info("验证成功");
                }
                return result;
            }
            catch (Exception ex)
            {
                result.IsSucceed = false;
                this.Log.Error(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Normalizes each task's RelationRobot and NotifyUser in place and builds fresh relation
        /// rows with new GUID IDs in "N" format. Any -未验证 marker is stripped first, so every name
        /// is checked again. A name that still cannot be found gets the marker back and a prefixed
        /// entry in noRelationStrList, but it still gets a relation row. Example: RelationRobot
        /// "A-未验证,B", where robot A now exists and B does not, becomes "A,B-未验证", adds "机器人-B" and
        /// yields two robot rows.
        /// </summary>
        public void CheckRobotAndUser(List<SVRInspectionTask> inspectionTasks, out List<SVRInspectionRelation> relations, out List<string> noRelationStrList)
        {
            relations = new List<SVRInspectionRelation>();
            List<string> strList = new List<string>();
            noRelationStrList = new List<string>();

            // Suffix that marks an unverified name. It is removed on entry and added back per
            // name, so it never piles up across runs.
            string noVerifyMark = "-未验证";

            //验证并替换名称为账号
            foreach (var task in inspectionTasks)
            {
                // A null column gives a null list and, after the join below, an empty string.
                // Empty pieces, such as the gap in "A,,B", are skipped and so drop out of the
                // rebuilt text.
                List<string> robotNames = task.RelationRobot?.Replace(noVerifyMark, "").Split(',').ToList();
                List<string> userNames = task.NotifyUser?.Replace(noVerifyMark, "").Split(',').ToList();
                // strList is reused for robots and then for users, so it is cleared before each
                // part.
                strList.Clear();
                //检查机器人
                if (robotNames?.Count > 0)
                {
                    foreach (var item in robotNames)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            if (this.MachineServer.GetMsgRobot(item) == null)
                            {
                                strList.Add(item + noVerifyMark);
                                noRelationStrList.Add("机器人-" + item);
                            }
                            else
                            {
                                strList.Add(item);
                            }
                            // ResName holds the bare name, without the marker.
                            relations.Add(new SVRInspectionRelation
                            {
                                ID = Guid.NewGuid().ToString("N"),
                                InspectionID = task.ID,
                                ResType = "机器人",
                                ResName = item
                            });
                        }
                    }
                }
                task.RelationRobot = string.Join(",", strList);
                strList.Clear();
                //检查通知用户
                if (userNames?.Count > 0)
                {
                    foreach (var item in userNames)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            var acc = this.MachineServer.GetAccount(item);
                            if (acc != null)
                            {
                                strList.Add(item);
                            }
                            else
                            {
                                strList.Add(item + noVerifyMark);
                                noRelationStrList.Add("通知用户-" + item);
                            }
                            // An unknown user is still linked, with ResType falling back to the
                            // name of AccountType.User. A found account records its own
                            // AccountType.
                            relations.Add(new SVRInspectionRelation
                            {
                                ID = Guid.NewGuid().ToString("N"),
                                InspectionID = task.ID,
                                ResType = $"{acc?.AccountType.ToString() ?? AccountType.User.ToString()}",
                                ResName = item
                            });
                        }
                    }
                }
                task.NotifyUser = string.Join(",", strList);
            }
        }
        /// <summary>
        /// 巡检日志
        /// </summary>
        /// <returns></returns>
        public CommonQueryPage GetSVRInspectionLogQueryPage()
        {
            SVRInspectionLogQuery query = new SVRInspectionLogQuery();
            // The log page opens filtered to the last week, with the date range tied to
            // Schedual.Instance.
            query.InspectionTime = new DateRange(Schedual.Instance);
            query.InspectionTime.TimeInterval = DateRangeInterval.LastWeek;
            var pageInfo = CommonQueryPage.CreatePage<SVRInspectionLogQuery, SVRInspectionLog>(query, new SVRInspectionLog());
            pageInfo.PageConfig.PageTitle = "巡检记录";
            pageInfo.PageConfig.CanImport = true;
            return pageInfo;
        }
        public RpcResponse<QueryResult<SVRInspectionLog>> GetSVRInspectionLog(SVRInspectionLogQuery query)
        {
            // Same pattern as the task query, but reading from the log table.
            query.SourceTable = this.SVR_InspectionLog;
            var data = query.GetQueryResult<SVRInspectionLog>();
            return data.Result;
        }

        /// <summary>
        /// 获取用户和组
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public RpcResponse<List<SVRInspectionRelation>> GetSVRInspectionRelation(SVRInspectionTask task)
        {
            // Only rows typed "User" or "Group" are returned, so rows stored with any other
            // account type are left out. The list converts implicitly to the response.
            return this.Inspection_Relation_Table.GetData<SVRInspectionRelation>(t => t.InspectionID == task.ID && (t.ResType == "User" || t.ResType == "Group"), null);
        }
        public RpcResponse<List<BaseAccount>> GetAccounts()
        {
            return this.MachineServer.GetAllAccounts();
        }
        /// <summary>
        /// 获取机器人
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public RpcResponse<List<SVRInspectionRelation>> GetSVRInspectionRobot(SVRInspectionTask task)
        {
            // Robot rows carry ResType "机器人", the same literal that CheckRobotAndUser and
            // SendNotify use.
            return this.Inspection_Relation_Table.GetData<SVRInspectionRelation>(t => t.InspectionID == task.ID && t.ResType == "机器人", null);
        }
        public RpcResponse<List<RobotConfig>> GetAllRobots()
        {
            return this.MachineServer.GetAllMsgRobots();
        }
        public RpcResponse<bool> AddSVRInspectionRelation(List<SVRInspectionRelation> relations)
        {
            // Rows without an ID get a new GUID in "N" format before the insert; rows that already
            // have an ID keep it.
            relations.ForEach(t => { if (string.IsNullOrEmpty(t.ID)) { t.ID = Guid.NewGuid().ToString("N"); } });
            RpcResponse<bool> outPut = new RpcResponse<bool>();
            // The Insert result is cast straight to bool and becomes Data; IsSucceed is not set
            // here.
            bool r = (bool)this.AppRuntime.RuntimeInfo.GlobalDB.Insert<SVRInspectionRelation>(relations, null, null, "ID");
            outPut.Data = r;
            return outPut;
        }
        public RpcResponse<bool> DelSVRInspectionTaskRelation(SVRInspectionTask task)
        {
            RpcResponse<bool> result = new RpcResponse<bool>();
            // A null task returns a new response untouched, without any database call.
            if (task == null)
            {
                return result;
            }
            try
            {
                // Removes every relation row of the task through a filter string built from its
                // ID.
                return this.Inspection_Relation_Table.Delete(string.Format("InspectionID ='{0}'", task.ID)).IsSucceed;
            }
            catch (Exception ex)
            {
                result.IsSucceed = false;
                result.Message = ex.Message;
                return result;
            }
        }
        public RpcResponse<bool> DelSVRInspectionRelation(List<string> relations)
        {
            RpcResponse<bool> result = new RpcResponse<bool>();
            // A null or empty list returns a new response without touching the database.
            if (relations == null || relations.Count == 0)
            {
                return result;
            }
            try
            {
                // Deletes relation rows by their own ID; true means at least one row was removed.
                return (AppRuntime.RuntimeInfo.GlobalDB as BaseDB).BatchDelete(relations.Select(t => (object)t), nameof(SVR_Inspection_Relation), "ID") > 0;
            }
            catch (Exception ex)
            {
                result.IsSucceed = false;
                result.Message = ex.Message;
                return result;
            }
        }
        /// <summary>
        /// Inverse of CheckRobotAndUser: rebuilds the task's two text columns from its stored
        /// relation rows and saves only those columns. Because ResName is stored bare, the result
        /// carries no -未验证 markers. Account types other than User and Group drop out of NotifyUser.
        /// </summary>
        public RpcResponse<ExecuteResult> UpdateRelationInfo(SVRInspectionTask task)
        {
            if (task == null)
            {
                return new ExecuteResult { IsSucceed = false };
            }
            var allRelation = Inspection_Relation_Table.GetData<SVRInspectionRelation>(t => t.InspectionID == task.ID, null);
            var robots = allRelation.Where(t => t.ResType == "机器人").Select(t => t.ResName).ToList();
            var users = allRelation.Where(t => t.ResType == "User" || t.ResType == "Group").Select(t => t.ResName).ToList();
            task.RelationRobot = string.Join(",", robots);
            task.NotifyUser = string.Join(",", users);
            return this.AppRuntime.RuntimeInfo.GlobalDB.Update(new List<SVRInspectionTask> { task }, t => new { t.RelationRobot, t.NotifyUser }, null, "ID");
        }
        /// <summary>
        /// Builds one report per robot from the given tasks and sends it together with the accounts
        /// to notify. The return value is always true. sendMsg collects each report followed by
        /// 发送成功 or 发送失败 and a line break.
        /// </summary>
        public bool SendNotify(List<SVRInspectionTask> mellariaTasks, out string sendMsg)
        {
            sendMsg = "";
            Dictionary<string, RobotMsgModel> robotMsgModels = new Dictionary<string, RobotMsgModel>();
            //加载关系
            var relations = this.Inspection_Relation_Table.GetData<SVRInspectionRelation>().ToLookup(t => t.InspectionID);
            foreach (var task in mellariaTasks)
            {
                // A task with no relation rows is only logged. A task that has rows but no robot
                // rows is skipped without a log.
                if (relations.Contains(task.ID))
                {
                    var robots = relations[task.ID]?.Where(t => t.ResType == "机器人")?.ToList();
                    foreach (var robot in robots)
                    {
                        // Accounts are gathered only for tasks whose result is not OK, so an
                        // all-OK report mentions no users. Otherwise every non-robot relation name
                        // is resolved through GetAccount. Example: task X with result NG, users U1
                        // and U2 and robot R adds U1 and U2 to R's account list.
                        List<BaseAccount> accounts = task.InspectionResult == TestResult.OK ? new List<BaseAccount>() : relations[task.ID].Where(t => t.ResType != "机器人").Select(t => MachineServer.GetInstance().GetAccount(t.ResName)).ToList();
                        // Several tasks that share a robot merge into one entry, appending their
                        // tasks and accounts.
                        if (robotMsgModels.TryGetValue(robot.ResName, out var resultItem))
                        {
                            resultItem.Tasks.Add(task);
                            resultItem.Accounts.AddRange(accounts);
                        }
                        else
                        {
                            // The robot config is looked up once per robot name, when its entry is
                            // created.
                            robotMsgModels[robot.ResName] = new RobotMsgModel()
                            {
                                RobotConfig = MachineServer.GetInstance().GetMsgRobot(robot.ResName),
                                Accounts = accounts,
                                Tasks = new List<SVRInspectionTask>() { task }
                            };
                        }
                    }
                }
                else
                {
                    this.Log.Error($"巡检任务【{task.TaskName}】,没有关联通知资源请检查任务");
                }

            }
            //发送消息
            foreach (var item in robotMsgModels.Values)
            {
                var mellariaTasks1 = item.Tasks;
                var robot = item.RobotConfig;
                // A robot name with no config is skipped, so nothing is sent and nothing is added
                // to sendMsg.
                if (robot != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine($"{robot.RobotName} 巡检报告, {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}");

                    foreach (var task in mellariaTasks1.Where(t => t.InspectionResult == TestResult.OK))
                    {
                        // Columns are the task name padded to 12 characters, the result padded to
                        // 4, then the report. OK tasks come first and NG tasks appear under a
                        // heading; tasks with any other result are not listed.
                        sb.AppendLine(task.TaskName.PadRight(12) + task.InspectionResult.ToString().PadRight(4) + task.InspectionReport);
                    }
                    if (mellariaTasks1.Exists(t => t.InspectionResult == TestResult.NG))
                    {
                        sb.AppendLine($"下列服务器存在问题");
                        foreach (var task in mellariaTasks1.Where(t => t.InspectionResult == TestResult.NG))
                        {
                            sb.AppendLine(task.TaskName.PadRight(12) + task.InspectionResult.ToString().PadRight(4) + task.InspectionReport);
                        }
                    }
                    var msg = sb.ToString();
                    sendMsg += msg;
                    var sendResult = SCADA_DAQ.Plugin.Machine.MsgRobot.Robot.SendMsg(robot, msg, item.Accounts);
                    if (sendResult.IsSucceed)
                    {
                        sendMsg += "发送成功";
                    }
                    else
                    {
                        sendMsg += "发送失败";
                    }
                    sendMsg += "\r\n";
                }
            }
            return true;
        }
    }
    /// <summary>
    /// Per-robot bundle built in SendNotify: the robot's config, the tasks in its report and the
    /// accounts to mention.
    /// </summary>
    class RobotMsgModel
    {
        public RobotConfig RobotConfig { get; set; }
        public List<SVRInspectionTask> Tasks { get; set; }
        public List<BaseAccount> Accounts { get; set; }
    }
    /// <summary>
    /// Configuration type passed to BaseService; it declares no settings.
    /// </summary>
    public class InspectionServerConfig : ObservableObject
    {
    }
}
