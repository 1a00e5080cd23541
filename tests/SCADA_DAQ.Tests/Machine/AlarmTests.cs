using Newtonsoft.Json.Linq;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// Register alarms: the annotation group of the shipped simulated device gives registers a trigger model; the
    /// program raises and resets the alarm, logs it in Base_AlarmLog and answers the alarm queries over RPC.
    /// </summary>
    public class AlarmTests
    {
        /// <summary>The shipped DeviceCfg.json with an annotation group: one alarm register per trigger model.</summary>
        internal static void AddAlarmAnnotations(MachineProgram program, params JObject[] more)
        {
            var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
            var cfg = JObject.Parse(File.ReadAllText(cfgFile));
            cfg["Devices"][0]["AnnotationGroup"] = 1;
            var annotations = new JArray
            {
                Annotation("4X2", "Temp", "温度过高", 204, new JObject { ["HighLimit"] = 50 }),
                Annotation("4X3", "Level", "液位过低", 205, new JObject { ["LowLimit"] = 10, ["TriggerType"] = "液位" }),
                Annotation("4X4", "Mode", "维修模式", 206, new JObject { ["ConstantValue"] = "3" }),
                Annotation("4X5", "Pressure", "压力区间", 207, new JObject { ["LowLimit"] = 10, ["HighLimit"] = 20 }),
                Annotation("4X6", "Door", "门打开", 201, new JObject { ["ResetValue"] = "0" }),
            };
            foreach (var item in more) annotations.Add(item);
            cfg["AnnotationGroups"] = new JArray { new JObject { ["ID"] = 1, ["GroupName"] = "报警", ["TargetDeviceID"] = "SimDevice", ["RegAnnotations"] = annotations } };
            File.WriteAllText(cfgFile, cfg.ToString());
        }

        private static JObject Annotation(string regName, string variable, string text, int triggerModel, JObject parameter)
        {
            parameter["TriggerParameterModel"] = triggerModel % 100; // as the configuration screen saves it
            return new JObject { ["RegName"] = regName, ["Variable"] = variable, ["Annotation"] = text, ["TriggerModel"] = triggerModel, ["TriggerParameter"] = parameter };
        }

        private static string[] ActiveAlarms(MachineProgram program)
        {
            return ((JArray)program.Rpc("GetAlarms", "SimDevice")["Data"]).Select(t => (string)t["AlarmCode"]).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void AlarmCodesImportIntoTheAlarmDatabaseBuiltFromGlobalSql()
        {
            // the alarm codes screen imports with DAL.Insert<AlarmCodeModel> into the alarm database the start builds from Global.sql
            var folder = Path.Combine(Path.GetTempPath(), "scada_alarmcode_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var db = new DIL.DILDB(folder, "Alarm.db");
            Assert.True(db.SO.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Global.sql"))).IsSucceed);
            var res = db.Insert<AlarmCodeModel>(new List<AlarmCodeModel> { new AlarmCodeModel { AlarmCode = "E01", AlarmType = "温度", AlarmDesc = "温度过高", Help = "E01.pdf" } });
            Assert.True(res.IsSucceed, $"{res.ErrorMessage}");
            Assert.Equal("温度过高", db.GetData<AlarmCodeModel>(t => t.AlarmCode == "E01").Single().AlarmDesc);
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void HighValueRaisesAnAlarmRowThatIsClosedWhenTheValueFalls()
        {
            using (var program = new MachineProgram())
            {
                AddAlarmAnnotations(program);
                program.Start();
                program.Rpc("WriteSignalReg", "SimDevice", "4X3", "20"); // level above its low limit: no alarm left

                Assert.True((bool)program.Rpc("WriteSignalReg", "SimDevice", "4X2", "80")["Data"]);
                var alarm = (JObject)program.Rpc("GetAlarms", "SimDevice")["Data"].Single();
                Assert.Equal("SimDevice.Temp", (string)alarm["Tag"]);
                Assert.Equal("温度过高 上限:50", (string)alarm["Desc"]);
                Assert.Equal(32, (int)program.Rpc("GetMachineRunInfo", new JObject())["Data"][0]["DeviceRunState"]); // Breakdown

                var row = MachineProgram.WaitFor(() => program.Rpc("GetHistoryAlarms", new JObject())["Data"]["Datas"], t => t.Count() == 2).Single(t => (string)t["Variable_Str"] == "Temp");
                Assert.Equal((string)alarm["Id"], (string)row["AlarmId_Str"]);
                Assert.Equal("SimDevice", (string)row["DeviceId_Str"]);
                Assert.Equal("Temp", (string)row["Variable_Str"]);
                Assert.Equal("超上限触发报警", (string)row["AlarmType_Str"]);
                Assert.False((bool)row["IsClosed_Bit"]);

                program.Rpc("WriteSignalReg", "SimDevice", "4X2", "20");
                Assert.Empty(ActiveAlarms(program));
                Assert.Equal(2, (int)program.Rpc("GetMachineRunInfo", new JObject())["Data"][0]["DeviceRunState"]); // Auto
                row = MachineProgram.WaitFor(() => program.Rpc("GetHistoryAlarms", new JObject())["Data"]["Datas"].Single(t => (string)t["Variable_Str"] == "Temp"), t => (bool)t["IsClosed_Bit"]);
                Assert.Equal((string)alarm["Id"], (string)row["AlarmId_Str"]);
                Assert.NotNull((string)row["RecoverTime_Dt"]);
                // the level alarm, active from the start until 4X3 was written, is logged under its 分类 and closed too
                var level = program.Rpc("GetHistoryAlarms", new JObject())["Data"]["Datas"].Single(t => (string)t["Variable_Str"] == "Level");
                Assert.True((bool)level["IsClosed_Bit"]);
                Assert.Equal("液位", (string)level["AlarmType_Str"]);
            }
        }

        [Fact]
        public void EachTriggerModelAlarmsOnItsOwnCondition()
        {
            using (var program = new MachineProgram())
            {
                AddAlarmAnnotations(program);
                program.Start();
                // at the start every register reads 0: below the low limit, outside the range, at the reset value
                Assert.Equal(new[] { "Level" }, ActiveAlarms(program));

                program.Rpc("WriteSignalReg", "SimDevice", "4X3", "20");
                program.Rpc("WriteSignalReg", "SimDevice", "4X4", "3");
                program.Rpc("WriteSignalReg", "SimDevice", "4X5", "15");
                program.Rpc("WriteSignalReg", "SimDevice", "4X6", "1");
                program.Rpc("WriteSignalReg", "SimDevice", "4X2", "50"); // at the limit is not above it
                Assert.Equal(new[] { "Door", "Mode", "Pressure" }, ActiveAlarms(program));

                program.Rpc("WriteSignalReg", "SimDevice", "4X4", "4");
                program.Rpc("WriteSignalReg", "SimDevice", "4X5", "20"); // at the high limit is outside the range
                program.Rpc("WriteSignalReg", "SimDevice", "4X6", "0");
                program.Rpc("WriteSignalReg", "SimDevice", "4X3", "5");
                Assert.Equal(new[] { "Level" }, ActiveAlarms(program));
            }
        }
    }
}
