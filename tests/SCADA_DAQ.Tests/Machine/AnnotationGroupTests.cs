using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The annotation group of the shipped simulated device with virtual (memory) registers, their expressions,
    /// annotation events and data dictionaries, in the running program.
    /// </summary>
    public class AnnotationGroupTests
    {
        static void Configure(MachineProgram program, string annotations, string deviceType = null, string defaults = null)
        {
            var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
            var cfg = JObject.Parse(File.ReadAllText(cfgFile));
            cfg["Devices"][0]["AnnotationGroup"] = 1;
            cfg["Devices"][0]["DeviceType"] = deviceType ?? (string)cfg["Devices"][0]["DeviceType"];
            cfg["Devices"][0]["MemonryDefaultValue"] = defaults == null ? null : JObject.Parse(defaults);
            cfg["DictionaryItems"] = JArray.Parse("[{'DictionaryName':'状态','DictionaryType':0,'Key':1,'Value':'运行'},{'DictionaryName':'状态','DictionaryType':0,'Key':2,'Value':'停止'}]");
            cfg["AnnotationGroups"] = JArray.Parse($"[{{'ID':1,'GroupName':'虚拟','TargetDeviceID':'SimDevice','RegAnnotations':{annotations}}}]");
            File.WriteAllText(cfgFile, cfg.ToString());
        }

        static string Reading(MachineProgram program, string reg) => (string)program.Rpc("GetListenReg", "SimDevice")["Data"][reg]["Reading"];

        [Fact]
        public void VirtualRegisterStartsWithItsDefaultAndIsWrittenOverRpc()
        {
            using (var program = new MachineProgram())
            {
                Configure(program, "[{'RegKind':3,'Variable':'Count'}]", defaults: "{'Count':'5'}");
                program.Start();
                Assert.Equal("5", Reading(program, "Count"));
                Assert.True((bool)program.Rpc("WriteSignalReg", "SimDevice", "Count", "9")["Data"]);
                Assert.Equal("9", Reading(program, "Count"));
            }
        }

        [Fact]
        public void ExpressionRegistersFollowTheRegistersTheyName()
        {
            using (var program = new MachineProgram())
            {
                Configure(program, "[{'RegName':'4X0','Variable':'Temp'},{'RegKind':3,'Variable':'Sum','Expression':'{Temp}+1'},{'RegKind':3,'Variable':'Twice','Expression':'{Sum}*2'}]");
                program.Start();
                Assert.Equal("2", Reading(program, "Twice"));
                program.Rpc("WriteSignalReg", "SimDevice", "4X0", "20");
                Assert.Equal("21", Reading(program, "Sum"));
                Assert.Equal("42", Reading(program, "Twice"));
            }
        }

        [Fact]
        public void RegisterShowsTheTextOfItsDataDictionary()
        {
            using (var program = new MachineProgram())
            {
                Configure(program, "[{'RegName':'4X1','Variable':'State','DataDictionaryName':'状态'}]");
                program.Start();
                program.Rpc("WriteSignalReg", "SimDevice", "4X1", "2");
                Assert.Equal("停止", Reading(program, "State"));
            }
        }

        [Fact]
        public void EventsRunTheMachineHandlerOrExpressionAndResetTheirRegister()
        {
            using (var program = new MachineProgram())
            {
                // a machine type with EV_ methods, in an assembly beside the program that the plug-in scan finds (SCADA*.dll)
                var code = "using SCADA.Drive;\nnamespace TestMachines\n{\n    public class EventDevice : SCADA_DAQ.Plugin.Machine.Device.BaseIODevice\n    {\n        public EventDevice(string id) : base(id) { }\n" +
                    "        bool EV_Copy(CustomerEventTriggerEventArgs e) { return GetListenReg(\"4X8\").WriteReg(e.NewValue + \"\" + e.TriggerModel); }\n" +
                    "        bool EV_Refuse(CustomerEventTriggerEventArgs e) { return false; }\n    }\n}\n";
                var references = new[] { typeof(object), typeof(SCADA.Drive.RegInfo), typeof(SCADA_DAQ.Plugin.Machine.BaseMachine), typeof(SCADA.CommonLib.IApp) }.Select(t => MetadataReference.CreateFromFile(t.Assembly.Location));
                var emitted = CSharpCompilation.Create("SCADA_TestMachines", new[] { CSharpSyntaxTree.ParseText(code) }, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(Path.Combine(program.Dir, "SCADA_TestMachines.dll"));
                Assert.True(emitted.Success, string.Join("\n", emitted.Diagnostics));
                Configure(program, "[{'RegName':'4X1','Variable':'Start','TriggerModel':102,'TriggerParameter':{'EventExcuteType':2,'EventHandle':'EV_Copy','ResetModel':4}}," +
                    "{'RegName':'4X2','Variable':'Stop','TriggerModel':102,'TriggerParameter':{'EventExcuteType':2,'EventHandle':'EV_Refuse','ResetModel':4}}," +
                    "{'RegName':'4X3','Variable':'Temp','TriggerModel':104,'TriggerParameter':{'HighLimit':50,'EventExcuteType':1,'Expression':'{Temp}*2','WriteBack':'4X9','ExcuteDelay':300}}]",
                    "TestMachines.EventDevice");
                program.Start();

                program.Rpc("WriteSignalReg", "SimDevice", "4X1", "7");
                MachineProgram.WaitFor(() => Reading(program, "4X8"), t => t == "7102");
                MachineProgram.WaitFor(() => Reading(program, "4X1"), t => t == "0"); // handler succeeded: reset
                program.Rpc("WriteSignalReg", "SimDevice", "4X2", "3");
                program.Rpc("WriteSignalReg", "SimDevice", "4X3", "60");
                MachineProgram.WaitFor(() => Reading(program, "4X9"), t => t == "120");
                Assert.Equal("3", Reading(program, "4X2")); // handler returned false: no reset after OK
            }
        }
    }
}
