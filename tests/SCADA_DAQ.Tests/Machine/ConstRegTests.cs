using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// Constant registers (RegKind.Const in the device's annotation group): a value written over RPC is saved in
    /// Base_ConstReg, answered by the constant-register query and restored when the program starts again.
    /// </summary>
    public class ConstRegTests
    {
        [Fact]
        public void WrittenConstantIsSavedAndRestoredAtTheNextStart()
        {
            using (var program = new MachineProgram())
            {
                var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
                var cfg = JObject.Parse(File.ReadAllText(cfgFile));
                cfg["Devices"][0]["AnnotationGroup"] = 1;
                cfg["AnnotationGroups"] = JArray.Parse("[{'ID':1,'GroupName':'常量','TargetDeviceID':'SimDevice','RegAnnotations':[{'RegKind':1,'Variable':'Recipe','Annotation':'配方号','Unit':'号'}]}]");
                File.WriteAllText(cfgFile, cfg.ToString());
                program.Start();

                var before = DateTime.Now.AddSeconds(-1);
                Assert.True((bool)program.Rpc("WriteSignalReg", "SimDevice", "Recipe", "5")["Data"]);
                Assert.True((bool)program.Rpc("WriteSignalReg", "SimDevice", "Recipe", "7")["Data"]);
                var row = MachineProgram.WaitFor(() => (JArray)program.Rpc("GetConstRegInfo", new JObject())["Data"]["Datas"], t => t.Count == 1 && (string)t[0]["Value"] == "7").Single();
                Assert.Equal("SimDevice.Recipe", (string)row["Path"]);
                Assert.Equal("配方号", (string)row["Annotation"]);
                Assert.True((DateTime)row["ModifyTime"] >= before);

                program.Stop();
                program.Start();
                Assert.Equal("7 号", (string)program.Rpc("GetListenReg", "SimDevice")["Data"]["Recipe"]["Reading"]);
                Assert.Single((JArray)program.Rpc("GetConstRegInfo", new JObject())["Data"]["Datas"]);
            }
        }
    }
}
