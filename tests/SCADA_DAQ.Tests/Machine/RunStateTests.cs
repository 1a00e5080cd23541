using Newtonsoft.Json.Linq;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// Device run-state history in Base_DeviceStateResume, and the scheduled jobs that purge it (with the alarm log)
    /// and restart the device service, added as Sys_JobScheduler rows and triggered over RPC.
    /// </summary>
    public class RunStateTests
    {
        internal static object Sql(MachineProgram program, string db, string sql)
        {
            using (var connection = new SQLiteConnection($"Data Source={Path.Combine(program.Dir, db)}"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Adds a job row of this type over RPC (as the job screen does), restarts the job service so that it schedules
        /// the row, triggers the job and waits for its run in the job log; whether it succeeded.
        /// </summary>
        internal static bool RunJob(MachineProgram program, string jobType, string policy)
        {
            var added = program.Rpc("EidtJob", new JObject { ["JobName_Str"] = jobType, ["JobType_Str"] = jobType, ["ExcutePolicy_Str"] = policy, ["IsEnable_Bit"] = true });
            Assert.True((bool)added["Data"]["IsSucceed"], added.ToString());
            Assert.True((bool)program.Rpc("RestartJobService")["Data"]);
            var id = Convert.ToInt32(MachineProgram.WaitFor(() => Sql(program, "LocalApp.db", $"select ID from Sys_JobScheduler where JobType_Str='{jobType}' and JobState_Str='启动成功'"), t => t != null));
            Assert.True((bool)program.Rpc("TriggerJob", new JObject { ["ID"] = id })["IsSucceed"]);
            var result = MachineProgram.WaitFor(() => Sql(program, "LocalApp.db", $"select ExcuteResult_Bit from Sys_JobSchedulerExcuteLog where JobId_Int={id}"), t => t != null, 30);
            return Convert.ToBoolean(result);
        }

        [Fact]
        public void StateChangesAreRecordedAndTheClearJobDropsOnlyOldRows()
        {
            using (var program = new MachineProgram())
            {
                AlarmTests.AddAlarmAnnotations(program);
                program.Start();
                program.Rpc("WriteSignalReg", "SimDevice", "4X3", "20"); // no alarm: the device runs (Auto)
                Thread.Sleep(4000);
                program.Rpc("WriteSignalReg", "SimDevice", "4X2", "80"); // an alarm: Breakdown

                // (at the start the level alarm holds the device in Breakdown until 4X3 is written)
                var rows = MachineProgram.WaitFor(() => new JArray(program.Rpc("GetDeviceStateResume", new JObject())["Data"]["Datas"].OrderBy(r => (DateTime)r["StartTime"])),
                    t => t.Count >= 2 && (int)t.Last()["DeviceRunState"] == 32 && t.Last()["EndTime"].Type == JTokenType.Null && t[t.Count - 2]["EndTime"].Type != JTokenType.Null);
                var auto = rows[rows.Count - 2];
                Assert.Equal(2, (int)auto["DeviceRunState"]);
                Assert.True((int)auto["Duration"] >= 3);
                Assert.Equal("SimDevice", (string)auto["Device"]);
                // one open row, the current state; the short offline state before the first scan is not kept open
                Assert.Equal(1L, Sql(program, "Alarm.db", "select count(*) from Base_DeviceStateResume where IsOpen_Bit=1"));
                Assert.Equal(0L, Sql(program, "Alarm.db", "select count(*) from Base_DeviceStateResume where StateCode_Int=1"));

                MachineProgram.WaitFor(() => Sql(program, "Alarm.db", "select count(*) from Base_AlarmLog where IsClosed_Bit=0"), t => (long)t == 1);
                var states = Sql(program, "Alarm.db", "select count(*) from Base_DeviceStateResume");
                var alarms = Sql(program, "Alarm.db", "select count(*) from Base_AlarmLog");
                Sql(program, "Alarm.db", "insert into Base_DeviceStateResume (StateId_Str, DeviceId_Str, StateCode_Int, CreateTime_Dt) values ('old', 'SimDevice', 2, '2020-01-01 00:00:00')");
                Sql(program, "Alarm.db", "insert into Base_AlarmLog (AlarmId_Str, DeviceId_Str, CreateTime_Dt) values ('old', 'SimDevice', '2020-01-01 00:00:00')");

                Assert.True(RunJob(program, "SCADA_DAQ.Customer.Jobs.MachineRunStateClear", "0 0 12 * * ?"));
                Assert.Equal(0L, Sql(program, "Alarm.db", "select count(*) from Base_DeviceStateResume where StateId_Str='old'"));
                Assert.Equal(0L, Sql(program, "Alarm.db", "select count(*) from Base_AlarmLog where AlarmId_Str='old'"));
                Assert.Equal(states, Sql(program, "Alarm.db", "select count(*) from Base_DeviceStateResume"));
                Assert.Equal(alarms, Sql(program, "Alarm.db", "select count(*) from Base_AlarmLog"));
            }
        }

        [Fact]
        public void MachineResetJobRestartsTheDeviceService()
        {
            using (var program = new MachineProgram())
            {
                program.Start();
                program.Rpc("WriteSignalReg", "SimDevice", "4X1", "123");
                var started = (string)program.Rpc("GetListenReg", "SimDevice")["Data"]["Sys_StartTime"]["Reading"];
                Thread.Sleep(1100); // the start time has whole seconds

                Assert.True(RunJob(program, "SCADA_DAQ.Customer.Jobs.MachineReset", "0 10 0 * * ?"));
                // a new device: its simulated registers start again from 0, the service answers again
                var regs = MachineProgram.WaitFor(() => (JObject)program.Rpc("GetListenReg", "SimDevice")["Data"], t => t != null && (string)t["Sys_StartTime"]["Reading"] != started);
                Assert.Equal("0", (string)regs["4X1"]["Reading"]);
                // the state open before the restart is closed by it
                MachineProgram.WaitFor(() => Sql(program, "Alarm.db", "select count(*) from Base_DeviceStateResume where Remark_Str='重启关闭'"), t => (long)t == 1);
            }
        }
    }
}
