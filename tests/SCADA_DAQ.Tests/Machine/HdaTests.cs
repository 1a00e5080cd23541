using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program's history store: tasks from DeviceCfg.json insert mapped register and constant values into a table of
    /// a SQLite database resource, on a cycle, a cron schedule and a register's rising value.
    /// </summary>
    public class HdaTests
    {
        [Fact]
        public void CyclicCronAndRegisterTriggeredTasksInsertMappedValuesIntoTheTable()
        {
            using (var program = new MachineProgram())
            {
                var dbFile = Path.Combine(program.Dir, "hda.db");
                SqliteFile.Exec(dbFile, "CREATE TABLE H(Id INTEGER PRIMARY KEY AUTOINCREMENT, Task TEXT, Val TEXT, Other TEXT)");
                var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
                var cfg = JObject.Parse(File.ReadAllText(cfgFile));
                var second = (JObject)cfg["Devices"][0].DeepClone();
                second["UID"] = "7d0f1d8e-3c47-4b0e-9a54-5f1c2b6f0002";
                second["DeviceID"] = "SimDevice2";
                ((JArray)cfg["Devices"]).Add(second);
                cfg["DataBaseResources"] = JArray.FromObject(new[] { new { Id = "hda", DataBaseConfig = new { ResourceName = "HdaDb", DBType = "Sqlite", FilePath = dbFile } } });
                cfg["HDATasks"] = JArray.Parse(@"[
  {'TaskId':'nodb','TaskName':'无数据库','MachineId':'SimDevice','DataBaseResourceId':'missing','TableName':'H',
   'TriggerConfig':{'TriggerModel':'Cyc','CycleTime':1},'Mapping':{'Task':{'ConstValue':'nodb'}}},
  {'TaskId':'cyc','TaskName':'周期','MachineId':'SimDevice','DataBaseResourceId':'hda','TableName':'H',
   'TriggerConfig':{'TriggerModel':'Cyc','CycleTime':1},
   'Mapping':{'Task':{'ConstValue':'cyc'},'Val':{'LinkReg':{'Variable':'4X1'}},'Other':{'MachineId':'SimDevice2','LinkReg':{'Variable':'4X0'}}}},
  {'TaskId':'cron','TaskName':'定时','MachineId':'SimDevice','DataBaseResourceId':'hda','TableName':'H',
   'TriggerConfig':{'TriggerModel':'Cron','CronExpression':'0/1 * * * * ?'},'Mapping':{'Task':{'ConstValue':'cron'}}},
  {'TaskId':'reg','TaskName':'上升沿','MachineId':'SimDevice','DataBaseResourceId':'hda','TableName':'H',
   'TriggerConfig':{'TriggerModel':'Reg','TriggerRegInfo':{'Variable':'4X2','TriggerModel':'RaiseEvent'}},
   'Mapping':{'Task':{'ConstValue':'reg'},'Val':{'LinkReg':{'Variable':'4X2'}}}}]");
                File.WriteAllText(cfgFile, cfg.ToString());
                program.Start();

                Assert.True((bool)program.Rpc("WriteSignalReg", "SimDevice", "4X1", "42")["Data"]);
                Assert.True((bool)program.Rpc("WriteSignalReg", "SimDevice2", "4X0", "7")["Data"]);
                Assert.True(SqliteFile.WaitFor(dbFile, "SELECT * FROM H WHERE Task='cyc' AND Val='42' AND Other='7'", 1).Rows.Count > 0);
                Assert.True(SqliteFile.WaitFor(dbFile, "SELECT * FROM H WHERE Task='cron'", 2).Rows.Count >= 2);

                // a rising value inserts a row; a falling one does not
                program.Rpc("WriteSignalReg", "SimDevice", "4X2", "5");
                Assert.Equal("5", SqliteFile.WaitFor(dbFile, "SELECT Val FROM H WHERE Task='reg'", 1).Rows[0][0]);
                program.Rpc("WriteSignalReg", "SimDevice", "4X2", "3");
                Thread.Sleep(1500);
                program.Rpc("WriteSignalReg", "SimDevice", "4X2", "9");
                SqliteFile.WaitFor(dbFile, "SELECT Val FROM H WHERE Task='reg'", 2);
                Thread.Sleep(500);
                var reg = SqliteFile.Query(dbFile, "SELECT Val FROM H WHERE Task='reg' ORDER BY Id");
                Assert.Equal(new[] { "5", "9" }, reg.Rows.Cast<System.Data.DataRow>().Select(t => (string)t[0]));

                // a task whose database resource is missing does not run, and does not stop the others
                Assert.Equal(0, SqliteFile.Query(dbFile, "SELECT * FROM H WHERE Task='nodb'").Rows.Count);
            }
        }

        [Fact]
        public void RegisterConditionsDecideWhichValuesInsertARow()
        {
            using (var program = new MachineProgram())
            {
                var dbFile = Path.Combine(program.Dir, "hda.db");
                SqliteFile.Exec(dbFile, "CREATE TABLE H(Id INTEGER PRIMARY KEY AUTOINCREMENT, Task TEXT, Val TEXT)");
                var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
                var cfg = JObject.Parse(File.ReadAllText(cfgFile));
                cfg["DataBaseResources"] = JArray.FromObject(new[] { new { Id = "hda", DataBaseConfig = new { ResourceName = "HdaDb", DBType = "Sqlite", FilePath = dbFile } } });
                var tasks = new JArray();
                foreach (var condition in new[] { "HighEvent:{'HighLimit':10}", "LowEvent:{'LowLimit':-2}", "RangeEvent:{'LowLimit':3,'HighLimit':6}", "ValueEvent:{'ConstantValue':'8'}" })
                {
                    var name = condition.Split(':')[0];
                    tasks.Add(JObject.Parse($@"{{'TaskName':'{name}','MachineId':'SimDevice','DataBaseResourceId':'hda','TableName':'H',
   'TriggerConfig':{{'TriggerModel':'Reg','TriggerRegInfo':{{'Variable':'4X5','TriggerModel':'{name}','TriggerParameter':{condition.Substring(name.Length + 1)}}}}},
   'Mapping':{{'Task':{{'ConstValue':'{name}'}},'Val':{{'LinkReg':{{'Variable':'4X5'}}}}}}}}"));
                }
                cfg["HDATasks"] = tasks;
                File.WriteAllText(cfgFile, cfg.ToString());
                program.Start();

                // limits are strict: 10 is not high, 3 not in range
                var rowCount = 0;
                foreach (var value in new[] { "5", "10", "11", "8", "-3", "3" })
                {
                    program.Rpc("WriteSignalReg", "SimDevice", "4X5", value);
                    if (value == "10" || value == "3")
                        Thread.Sleep(1500);
                    else
                        SqliteFile.WaitFor(dbFile, "SELECT Id FROM H", ++rowCount);
                }
                Thread.Sleep(500);
                var rows = SqliteFile.Query(dbFile, "SELECT Task, Val FROM H ORDER BY Id").Rows.Cast<System.Data.DataRow>().Select(t => $"{t[0]}={t[1]}");
                Assert.Equal(new[] { "RangeEvent=5", "HighEvent=11", "ValueEvent=8", "LowEvent=-3" }, rows);
            }
        }
    }
}
