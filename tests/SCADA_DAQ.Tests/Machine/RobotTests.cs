using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// The program's message robots (WeCom, DingDing, FeiShu) from DeviceCfg.json, sending through RobotSendMsg over RPC
    /// to a loopback receiver that answers as each service does.
    /// </summary>
    public class RobotTests
    {
        [Fact]
        public void RobotSendMsgPostsEachRobotsFormatAndReportsItsAnswer()
        {
            using (var receiver = new HttpReceiver(path =>
                path == "/fs" ? "{\"code\":0,\"msg\":\"success\"}" :
                path == "/bad" ? "{\"errcode\":93000,\"errmsg\":\"invalid webhook url\"}" : "{\"errcode\":0,\"errmsg\":\"ok\"}"))
            using (var program = new MachineProgram())
            {
                var cfgFile = Path.Combine(program.Dir, "DeviceCfg.json");
                var cfg = JObject.Parse(File.ReadAllText(cfgFile));
                cfg["Robots"] = JArray.FromObject(new object[]
                {
                    new { IsEnable = true, RobotName = "wx", RobotType = "WeCom", WebHookUrl = receiver.Url + "wx", MentionedMobileList = new[] { "13800000000" } },
                    new { IsEnable = true, RobotName = "dd", RobotType = "DingDing", WebHookUrl = receiver.Url + "dd" },
                    new { IsEnable = true, RobotName = "fs", RobotType = "FeiShu", WebHookUrl = receiver.Url + "fs" },
                    new { IsEnable = true, RobotName = "bad", RobotType = "WeCom", WebHookUrl = receiver.Url + "bad" },
                    new { IsEnable = false, RobotName = "off", RobotType = "WeCom", WebHookUrl = receiver.Url + "off" },
                });
                File.WriteAllText(cfgFile, cfg.ToString());
                program.Start();

                // WeCom: without a list from the caller the robot's own mention list goes with the text
                var result = program.Rpc("RobotSendMsg", "wx", "设备报警", null);
                Assert.True((bool)result["Data"]["IsSucceed"]);
                var wx = receiver.Bodies("/wx").Single();
                Assert.Equal("text", (string)wx["msgtype"]);
                Assert.Equal("设备报警", (string)wx["text"]["content"]);
                Assert.Equal(new[] { "13800000000" }, wx["text"]["mentioned_mobile_list"].Select(t => (string)t));

                // DingDing: mobiles in "at", "@all" as isAtAll
                Assert.True((bool)program.Rpc("RobotSendMsg", "dd", "hello", new[] { "13900000000", "@all" })["Data"]["IsSucceed"]);
                var dd = receiver.Bodies("/dd").Single();
                Assert.Equal("hello", (string)dd["text"]["content"]);
                Assert.Equal(new[] { "13900000000" }, dd["at"]["atMobiles"].Select(t => (string)t));
                Assert.True((bool)dd["at"]["isAtAll"]);

                // FeiShu: answers with "code"; the mentions are written into the text
                Assert.True((bool)program.Rpc("RobotSendMsg", "fs", "hello", new[] { "ou_1" })["Data"]["IsSucceed"]);
                var fs = receiver.Bodies("/fs").Single();
                Assert.Equal("text", (string)fs["msg_type"]);
                Assert.StartsWith("hello", (string)fs["content"]["text"]);
                Assert.EndsWith("<at user_id=\"ou_1\"></at>", (string)fs["content"]["text"]);

                // a non-zero errcode is a failed send carrying the code
                var bad = program.Rpc("RobotSendMsg", "bad", "hello", null)["Data"];
                Assert.False((bool)bad["IsSucceed"]);
                Assert.Equal(93000, (int)bad["Errcode"]);
                Assert.Equal("invalid webhook url", (string)bad["Errmsg"]);

                // a disabled robot is not found
                var off = program.Rpc("RobotSendMsg", "off", "hello", null);
                Assert.False((bool)off["IsSucceed"]);
                Assert.Equal("机器人资源没有找到", (string)off["Error"]["Message"]);
                Assert.Empty(receiver.Bodies("/off"));
            }
        }
    }
}
