using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program's webhooks: tasks from DeviceCfg.json post the trigger and the mapped values as JSON to a loopback
    /// receiver, on a register change and on a cron schedule.
    /// </summary>
    public class WebHookTests
    {
        [Fact]
        public void RegisterAndCronTriggersPostTheMappedValues()
        {
            using (var receiver = new HttpReceiver(path => "{}"))
            using (var program = new MachineProgram())
            {
                var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
                var cfg = JObject.Parse(File.ReadAllText(cfgFile));
                cfg["WebHookTasks"] = JArray.Parse(@"[
  {'TaskId':'reg','TaskName':'变化推送','MachineId':'SimDevice','RequestUrl':'" + receiver.Url + @"reg',
   'TriggerConfig':{'TriggerModel':'Reg','TriggerRegInfo':{'Variable':'4X3','TriggerModel':'ChangedEvent','TriggerParameter':{'ResetValue':'0'}}},
   'Mapping':{'a':{'Key':'v','Desc':'值','LinkReg':{'Variable':'4X3'}},'b':{'Key':'line','ConstValue':'L1'}}},
  {'TaskId':'cron','TaskName':'定时推送','MachineId':'SimDevice','RequestUrl':'" + receiver.Url + @"cron',
   'TriggerConfig':{'TriggerModel':'Cron','CronExpression':'0/1 * * * * ?'},'Mapping':{'a':{'LinkReg':{'Variable':'4X4'}}}}]");
                File.WriteAllText(cfgFile, cfg.ToString());
                program.Start();

                program.Rpc("WriteSignalReg", "SimDevice", "4X3", "5");
                var body = receiver.WaitFor("/reg", 1).Single();
                Assert.Equal("变化推送", (string)body["TaskName"]);
                Assert.Equal("SimDevice", (string)body["TriggerMachine"]);
                Assert.Equal("4X3", (string)body["TriggerReg"]);
                Assert.Equal(5, (double)body["TriggerValue"]);
                var items = body["Items"].ToDictionary(t => (string)t["Key"]);
                Assert.Equal("5", (string)items["v"]["Value"]);
                Assert.Equal("值", (string)items["v"]["Desc"]);
                Assert.Equal("L1", (string)items["line"]["Value"]);

                // back to the reset value: no post
                program.Rpc("WriteSignalReg", "SimDevice", "4X3", "0");
                Thread.Sleep(1500);
                Assert.Single(receiver.Bodies("/reg"));

                // the cron task posts each second; an unnamed item takes the linked variable as its key
                program.Rpc("WriteSignalReg", "SimDevice", "4X4", "77");
                Thread.Sleep(1200);
                var cron = receiver.WaitFor("/cron", receiver.Bodies("/cron").Count + 1).Last();
                Assert.Equal("77", (string)cron["Items"][0]["Value"]);
                Assert.Equal("4X4", (string)cron["Items"][0]["Key"]);
            }
        }
    }
}
