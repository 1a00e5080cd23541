using Newtonsoft.Json.Linq;
using SCADA_DAQ.Plugin.Core;
using SCADA_DAQ.Plugin.Core.RemoteFileManage;
using SCADA_DAQ.Plugin.Core.WatchDog;
using SCADA_DAQ.Tests.WatchDog;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static SCADA_DAQ.Tests.WatchDog.WatchDogFixture;

namespace SCADA_DAQ.Tests.Core
{
    /// <summary>The clients of the watchdog, the remote file store and the web host's reports.</summary>
    [Collection("Core")]
    public class RemoteClientTests : IClassFixture<WatchDogFixture>
    {
        private readonly WatchDogFixture wd;

        public RemoteClientTests(WatchDogFixture fixture)
        {
            wd = fixture;
        }

        /// <summary>WatchDogHelper against the watchdog program's own web server and monitor (in-process, free port).</summary>
        [Fact]
        public void WatchDogHelperRegistersHeartbeatsAndReads()
        {
            var target = wd.NewTarget("client");
            WatchDogHelper.Init(wd.Port);
            var model = new MonitorModel { TargetPath = target, Interval = 1, CPULimit = 100, MemoryLimit = 1500 };
            try
            {
                Assert.True(WatchDogHelper.RegisterWatchDogAsync(model).Result);
                Assert.NotEqual(0, wd.WaitForRunning(target));
                Assert.True(WatchDogHelper.SendHeartBeat(model));
                var status = WatchDogHelper.GetWatchDogStatus().Single(t => t.TargetPath == target);
                Assert.NotEqual(DateTime.MinValue, status.LastHeartBeatTime);
                Assert.True(status.CurProcessId > 0);
                Assert.Equal(wd.Port, WatchDogHelper.GetWatchDogInfo().Port);
            }
            finally
            {
                wd.Post("UnRegister", new { TargetPath = target });
            }
        }

        /// <summary>
        /// RemoteFileManageHelper uploads (then registers the file), lists and downloads against loopback file endpoints;
        /// JalvevikCoreManage reports the app and a fault to the web host.
        /// </summary>
        [Fact]
        public void RemoteFilesAndReports()
        {
            using (var web = new LoopbackWebHost())
            using (var app = new CoreTestApp(web.Port))
            {
                web.Reply = (request, body) =>
                    request.StartsWith("POST /FileManage/UpLoad") ? "true"
                    : request.StartsWith("POST /FileManage/GetFileList") ? "[{\"ID\":1,\"FileName\":\"a.txt\",\"FilePath\":\"FileManagement\\\\a.txt\"}]"
                    : request.StartsWith("GET /FileManage/Down") ? "file content"
                    : body.Contains("AppReportSelf") ? "{\"IsSucceed\":true,\"Data\":\"APP-1\"}"
                    : "{\"IsSucceed\":true,\"Data\":true}";
                var file = Path.Combine(app.Folder, "设备.txt");
                File.WriteAllText(file, "hello");
                var helper = new RemoteFileManageHelper { RuntimeApp = app };
                bool uploaded = false, downloaded = false;
                helper.UploadFileCompleted += (s, e) => uploaded = e.Error == null;
                helper.DownloadFileCompleted += (s, e) => downloaded = e.Error == null;

                helper.UpLoadFile(file, RemoteFileKind.设备配置文件, "备注", "g1");
                Assert.True(WaitFor(() => uploaded, 5000));
                var (upload, content) = web.Next();
                Assert.StartsWith("POST /FileManage/UpLoad?name=FileManagement", upload);
                Assert.Contains("设备配置文件", Uri.UnescapeDataString(upload));
                Assert.Contains("hello", content);
                var (info, infoBody) = web.Next();
                Assert.Equal("POST /FileManage/UpdateFileMangementInfo", info);
                Assert.Equal("设备.txt", (string)JObject.Parse(infoBody)["FileName"]);
                Assert.Contains("上传成功", app.Toasts);

                var list = helper.QueryFileList(new FileManageQuery { AppName = "SCADA_DAQ" }).Result;
                Assert.Equal("a.txt", list.Single().FileName);
                web.Next();

                var saved = Path.Combine(app.Folder, "down.txt");
                helper.DownLoadFile("FileManagement\\a.txt", saved);
                Assert.True(WaitFor(() => downloaded, 5000));
                Assert.Equal("file content", File.ReadAllText(saved));
                web.Next();

                Assert.True(JalvevikCoreManage.ReportAppInfo(new { AppName = "SCADA_DAQ" }, out var appName));
                Assert.Equal("APP-1", appName);
                Assert.Contains("AppReportSelf", web.Next().Body);
                JalvevikCoreManage.FalatReport("SCADA_DAQ#PLC1#timeout");
                var fault = JObject.Parse(web.Next().Body)["RpcPara"];
                Assert.Equal("AppFatalReport", (string)fault["Method"]);
                Assert.Equal("SCADA_DAQ#PLC1#timeout", (string)fault["Paras"][0]);
            }
        }
    }
}
