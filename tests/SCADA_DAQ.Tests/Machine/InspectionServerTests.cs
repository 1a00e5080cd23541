using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program's inspection service over RPC: tasks in Global.db's SVR_Inspection tables, their robots and users
    /// checked against DeviceCfg.json, the log query, and a report sent through a robot to a loopback receiver.
    /// </summary>
    public class InspectionServerTests
    {
        static JObject Data(JObject response)
        {
            Assert.True((bool)response["IsSucceed"], response.ToString());
            return response["Data"] as JObject;
        }

        static JObject TaskRow(MachineProgram program, string name) =>
            (JObject)Data(program.Rpc("GetSVRInspectionTask", new JObject()))["Datas"].Single(t => (string)t["TaskName"] == name);

        [Fact]
        public void TasksAreCreatedEditedValidatedAndReportedThroughARobot()
        {
            var hookPort = MachineProgram.FreePort();
            var posts = new List<string>();
            using (var receiver = new HttpListener())
            using (var program = new MachineProgram())
            {
                receiver.Prefixes.Add($"http://127.0.0.1:{hookPort}/hook/");
                receiver.Start();
                new Thread(() =>
                {
                    while (receiver.IsListening)
                    {
                        try
                        {
                            var context = receiver.GetContext();
                            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                                lock (posts) posts.Add(reader.ReadToEnd());
                            var reply = Encoding.UTF8.GetBytes("{\"errcode\":0,\"errmsg\":\"ok\"}");
                            context.Response.ContentType = "application/json";
                            context.Response.OutputStream.Write(reply, 0, reply.Length);
                            context.Response.Close();
                        }
                        catch (Exception) { return; }
                    }
                }) { IsBackground = true }.Start();
                var robot = new JObject { ["IsEnable"] = true, ["RobotName"] = "巡检机器人", ["RobotType"] = "WeCom", ["WebHookUrl"] = $"http://127.0.0.1:{hookPort}/hook/" };
                File.WriteAllText(Path.Combine(program.Dir, "DeviceCfg.json"), new JObject { ["Devices"] = new JArray(), ["Robots"] = new JArray(robot) }.ToString());
                program.Start();

                // create, then edit every field of the form
                Assert.True((bool)Data(program.Rpc("EditSVRInspectionTask", new JObject { ["TaskName"] = "web", ["ServerName"] = "srv1", ["ServerType"] = "Http", ["ServerUrl"] = "http://127.0.0.1:1" }))["IsSucceed"]);
                var web = TaskRow(program, "web");
                web["TaskName"] = "web-2";
                web["ServerName"] = "srv2";
                Assert.True((bool)Data(program.Rpc("EditSVRInspectionTask", web))["IsSucceed"]);
                web = TaskRow(program, "web-2");
                Assert.Equal("srv2", (string)web["ServerName"]);

                // an imported task gets its robots and users related; names nobody knows are marked
                program.Rpc("AddOrUpdateSVRInspectionTask", new JArray(new JObject { ["TaskName"] = "db", ["ServerName"] = "srv3", ["RelationRobot"] = "巡检机器人,无此机器人", ["NotifyUser"] = "nobody" }), "");
                var db = TaskRow(program, "db");
                Assert.Equal("巡检机器人,无此机器人-未验证", (string)db["RelationRobot"]);
                Assert.Equal("nobody-未验证", (string)db["NotifyUser"]);
                var robots = (JArray)program.Rpc("GetSVRInspectionRobot", db)["Data"];
                Assert.Equal(new[] { "巡检机器人", "无此机器人" }, robots.Select(t => (string)t["ResName"]).OrderBy(t => t, StringComparer.Ordinal));
                var validation = Data(program.Rpc("ValidateTasks"));
                Assert.True((bool)validation["IsSucceed"]);
                Assert.Equal("请补充数据：机器人-无此机器人,通知用户-nobody", (string)validation["ErrorMessage"]);

                // a name added to a task's robot field, then to its user field, is related on validation, once
                foreach (var field in new[] { new[] { "RelationRobot_Str", "巡检机器人,新机器人" }, new[] { "NotifyUser_Str", "nobody,somebody" } })
                {
                    using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(program.Dir, "Global.db")))
                    {
                        connection.Open();
                        var update = new SQLiteCommand($"update SVR_Inspection set {field[0]} = @v where ID = @id", connection);
                        update.Parameters.AddWithValue("@v", field[1]);
                        update.Parameters.AddWithValue("@id", (long)db["ID"]);
                        update.ExecuteNonQuery();
                    }
                    SQLiteConnection.ClearAllPools();
                    Assert.True((bool)Data(program.Rpc("ValidateTasks"))["IsSucceed"]);
                }
                Assert.Equal(new[] { "巡检机器人", "新机器人", "无此机器人" }, ((JArray)program.Rpc("GetSVRInspectionRobot", db)["Data"]).Select(t => (string)t["ResName"]).OrderBy(t => t, StringComparer.Ordinal));
                Assert.Equal(new[] { "nobody", "somebody" }, ((JArray)program.Rpc("GetSVRInspectionRelation", db)["Data"]).Select(t => (string)t["ResName"]).OrderBy(t => t, StringComparer.Ordinal));

                // a relation added by hand, then one report per robot
                Assert.True((bool)program.Rpc("AddSVRInspectionRelation", new JArray(new JObject { ["InspectionID"] = web["ID"], ["ResType"] = "机器人", ["ResName"] = "巡检机器人" }))["Data"]);
                var results = new JArray(
                    new JObject { ["ID"] = web["ID"], ["TaskName"] = "web-2", ["InspectionResult"] = 2, ["InspectionReport"] = "超时" },
                    new JObject { ["ID"] = db["ID"], ["TaskName"] = "db", ["InspectionResult"] = 1, ["InspectionReport"] = "正常" });
                Assert.True((bool)program.Rpc("SendNotify", results, "")["Data"]);
                lock (posts)
                {
                    var text = (string)JObject.Parse(posts.Single())["text"]["content"];
                    Assert.StartsWith("巡检机器人 巡检报告", text);
                    Assert.Contains("db".PadRight(12) + "OK  正常", text);
                    Assert.Contains("下列服务器存在问题\nweb-2".Replace("\n", Environment.NewLine), text);
                }

                // the log page's default range (last week) finds a log row of seven days ago
                using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(program.Dir, "Global.db")))
                {
                    connection.Open();
                    var insert = new SQLiteCommand("insert into SVR_InspectionLog (TaskName_Str, ServerName_Str, InspectionResult_Int, InspectionTime_Dt) values ('web-2', 'srv2', 2, @t)", connection);
                    insert.Parameters.AddWithValue("@t", DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd HH:mm:ss"));
                    insert.ExecuteNonQuery();
                }
                SQLiteConnection.ClearAllPools();
                var range = Data(program.Rpc("GetSVRInspectionLogQueryPage"))["queryItems"].Single(t => (string)t["prop"] == "InspectionTime")["defaultValue"];
                var logs = Data(program.Rpc("GetSVRInspectionLog", new JObject { ["InspectionTime"] = range }))["Datas"];
                Assert.Equal("web-2", (string)logs.Single()["TaskName"]);
            }
        }
    }
}
