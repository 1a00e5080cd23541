using Newtonsoft.Json.Linq;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core.RemoteFileManage;
using SCADA_DAQ.Plugin.Core.Service;
using SCADA_DAQ.Plugin.RESTful;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.RESTful
{
    /// <summary>
    /// The program's RESTful web API (010 RESTfulService + Startup + controllers), started in-process on a free
    /// loopback port as ServiceHost starts it from its Sys_Service row, and called over HTTP.
    /// </summary>
    [Collection("RESTful")]
    public class RestfulServiceTests : IDisposable, IClassFixture<ProgramDomain>
    {
        readonly ProgramDomain program;
        readonly System.Collections.Generic.List<RestfulHost> hosts = new System.Collections.Generic.List<RestfulHost>();
        readonly HttpClient client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.None }) { Timeout = TimeSpan.FromSeconds(20) };

        public RestfulServiceTests(ProgramDomain program)
        {
            this.program = program;
        }

        public void Dispose()
        {
            client.Dispose();
            foreach (var host in hosts)
            {
                host.Stop();
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts the service from its row's JSON in the program's domain and waits until it answers.</summary>
        RestfulHost StartRestful(string configJson, bool withWebComm = false)
        {
            var host = program.CreateHost();
            hosts.Add(host);
            if (withWebComm)
            {
                Assert.True(host.StartWebComm());
            }
            Assert.True(host.StartRestful(configJson));
            var deadline = DateTime.Now.AddSeconds(15);
            using (var probe = new HttpClient { Timeout = TimeSpan.FromSeconds(1) })
            {
                while (DateTime.Now < deadline)
                {
                    try
                    {
                        if (probe.GetAsync(Url(host, "/api/RpcInvoke")).Result.IsSuccessStatusCode) return host;
                    }
                    catch (AggregateException) { }
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("RESTful service did not answer");
        }

        static bool PortIsFree(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        static string Url(RestfulHost host, string path) => $"http://127.0.0.1:{host.Port}{path}";

        static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

        static JObject Body(HttpResponseMessage response)
        {
            var bytes = response.Content.ReadAsByteArrayAsync().Result;
            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                bytes = GzipHelper.DeCompress(bytes);
            }
            return JObject.Parse(Encoding.UTF8.GetString(bytes));
        }

        const string GetAppInfoRequest = "{\"RequestId\":\"r1\",\"RpcPara\":{\"Method\":\"GetAppInfo\",\"Paras\":[]}}";

        [Fact]
        public void WebApiRunsAndInvokesRpcOfLoadedService_GzipWhenAsked()
        {
            var rest = StartRestful($"{{\"Port\":{FreePort()},\"EnableSwagger\":false}}", withWebComm: true);
            var running = Body(client.GetAsync(Url(rest, "/api/RpcInvoke")).Result);
            Assert.Equal(2, (int)running["code"]);
            Assert.Equal("web api is running", (string)running["message"]);

            var plain = client.PostAsync(Url(rest, "/api/RpcInvoke/Invoke"), Json(GetAppInfoRequest)).Result;
            Assert.Empty(plain.Content.Headers.ContentEncoding);
            var result = Body(plain);
            Assert.True((bool)result["IsSucceed"]);
            Assert.Equal("r1", (string)result["RequestId"]);
            Assert.Equal("GetAppInfo", (string)result["Method"]);
            Assert.Equal(rest.ProductName, (string)result["Data"]["ProductName"]);

            var request = new HttpRequestMessage(HttpMethod.Post, Url(rest, "/api/RpcInvoke/Invoke")) { Content = Json(GetAppInfoRequest) };
            request.Headers.AcceptEncoding.ParseAdd("gzip");
            var zipped = client.SendAsync(request).Result;
            Assert.Contains("gzip", zipped.Content.Headers.ContentEncoding);
            Assert.Equal(rest.ProductName, (string)Body(zipped)["Data"]["ProductName"]);

            // An unknown method is an RPC failure in the body, not an HTTP error.
            var missing = Body(client.PostAsync(Url(rest, "/api/RpcInvoke/Invoke"), Json("{\"RpcPara\":{\"Method\":\"NoSuchMethod\",\"Paras\":[]}}")).Result);
            Assert.False((bool)missing["IsSucceed"]);
        }

        [Fact]
        public void ProxyInvoke_LocalCallAndForwardToLoopbackUrl()
        {
            var rest = StartRestful($"{{\"Port\":{FreePort()},\"EnableSwagger\":false}}", withWebComm: true);
            var local = Body(client.PostAsync(Url(rest, "/api/ProxyInvoke"), Json(GetAppInfoRequest)).Result);
            Assert.True((bool)local["IsSucceed"]);
            Assert.Equal(rest.ProductName, (string)local["Data"]["ProductName"]);

            // Forwarded by POST to the RPC endpoint of this same server on 127.0.0.1: Data is the remote reply.
            var forward = "{\"RpcPara\":{\"Method\":\"GetAppInfo\",\"Paras\":[]},\"ProxyConfig\":{\"ProxyUrl\":\""
                + Url(rest, "/api/RpcInvoke/Invoke") + "\",\"ProxyMethod\":\"POST\"}}";
            var forwarded = Body(client.PostAsync(Url(rest, "/api/ProxyInvoke"), Json(forward)).Result);
            Assert.True((bool)forwarded["IsSucceed"]);
            Assert.True((bool)forwarded["Data"]["IsSucceed"]);
            Assert.Equal(rest.ProductName, (string)forwarded["Data"]["Data"]["ProductName"]);
        }

        [Fact]
        public void FileManage_UploadDownloadDeleteReleaseLog()
        {
            var rest = StartRestful($"{{\"Port\":{FreePort()},\"EnableSwagger\":false}}");
            var folder = "FileManagement-" + Guid.NewGuid().ToString("N");
            // The 006 client builds names with '\' (RemoteFileManageHelper.UpLoadFile).
            var name = folder + "\\SCADA_DAQ\\设备配置文件\\config.json";
            var stored = Path.Combine(Path.GetFullPath(Path.Combine("Content", "FileManage")), folder, "SCADA_DAQ", "设备配置文件", "config.json");
            try
            {
                var data = Encoding.UTF8.GetBytes("{\"Port\":502}");
                var form = new MultipartFormDataContent { { new ByteArrayContent(data), "file", "config.json" } };
                var upload = client.PostAsync(Url(rest, "/FileManage/UpLoad?name=" + Uri.EscapeDataString(name)), form).Result;
                Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
                Assert.Equal(data, File.ReadAllBytes(stored));

                var down = client.GetAsync(Url(rest, "/FileManage/Down?name=" + Uri.EscapeDataString(name))).Result;
                Assert.Equal(data, down.Content.ReadAsByteArrayAsync().Result);
                Assert.Equal("config.json", down.Headers.GetValues("FileName").Single());
                // A read held open elsewhere, as a concurrent download holds it, does not block the download.
                using (new FileStream(stored, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var held = client.GetAsync(Url(rest, "/FileManage/Down?name=" + Uri.EscapeDataString(name))).Result;
                    Assert.Equal(HttpStatusCode.OK, held.StatusCode);
                    Assert.Equal(data, held.Content.ReadAsByteArrayAsync().Result);
                }

                // A name leaving the managed folder is refused.
                var outside = new MultipartFormDataContent { { new ByteArrayContent(data), "file", "x.txt" } };
                var refused = client.PostAsync(Url(rest, "/FileManage/UpLoad?name=" + Uri.EscapeDataString("..\\..\\x.txt")), outside).Result;
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

                var delete = client.PostAsync(Url(rest, "/FileManage/DeleteFile?name=" + Uri.EscapeDataString(name)), new StringContent("")).Result;
                Assert.Equal("true", delete.Content.ReadAsAsync<string>().Result);
                Assert.False(File.Exists(stored));

                var release = client.PostAsync(Url(rest, "/FileManage/AppReleaseLog"),
                    Json("{\"AppName\":\"SCADA_DAQ\",\"ClientVersion\":2,\"FileList\":[{\"FileRelativePath\":\"SCADA_DAQ.exe\",\"MD5\":\"00\"}]}")).Result;
                Assert.Equal("true", release.Content.ReadAsAsync<string>().Result);
            }
            finally
            {
                var managed = Path.Combine("Content", "FileManage", folder);
                if (Directory.Exists(managed)) Directory.Delete(managed, true);
            }
        }

        [Fact]
        public void RemoteFileManageHelper_UploadListUpdateDownload()
        {
            var rest = StartRestful($"{{\"Port\":{FreePort()},\"EnableSwagger\":false}}");
            using (var app = new TestApp())
            {
                // The 006 client, pointed at this server; its product id names the folder its uploads go to.
                app.SystemConfig.WebServerPort = rest.Port;
                app.SystemConfig.ComputerTag = "PC-01";
                app.RuntimeInfo.ProductId = "App-" + Guid.NewGuid().ToString("N");
                var helper = new RemoteFileManageHelper { RuntimeApp = app };
                var source = Path.Combine(app.Folder, "device.json");
                File.WriteAllText(source, "{\"Port\":502}");
                var managed = Path.Combine("Content", "FileManage", "FileManagement", app.RuntimeInfo.ProductId);
                try
                {
                    var uploaded = new ManualResetEventSlim();
                    Exception uploadError = null;
                    helper.UploadFileCompleted += (s, e) => { uploadError = e.Error; uploaded.Set(); };
                    helper.UpLoadFile(source, RemoteFileKind.设备配置文件, "first", "默认组");
                    Assert.True(uploaded.Wait(15000));
                    Assert.Null(uploadError);

                    // Listed only under its own kind; registered by the upload's UpdateFileMangementInfo.
                    var query = new FileManageQuery { AppName = app.RuntimeInfo.ProductId, FileKind = RemoteFileKind.设备配置文件 };
                    var file = Assert.Single(helper.QueryFileList(query).Result);
                    Assert.Empty(helper.QueryFileList(new FileManageQuery { AppName = app.RuntimeInfo.ProductId }).Result);
                    Assert.Equal(("device.json", "first", "默认组", "PC-01", MD5Helper.GetFileMD5(source)), (file.FileName, file.Remark, file.FileGroup, file.ClientName, file.MD5));
                    Assert.StartsWith("FileManagement\\" + app.RuntimeInfo.ProductId + "\\设备配置文件\\device_", file.FilePath);

                    // Updating the info again keeps its ID and upload time.
                    file.Remark = "second";
                    var update = new WebApiHelper(app.SystemConfig.WebHost + "/FileManage/UpdateFileMangementInfo").POST<RpcResponse<bool>>(file);
                    Assert.True(update.IsSucceed && (bool)update.Data);
                    var updated = Assert.Single(helper.QueryFileList(query).Result);
                    Assert.Equal((file.ID, file.CreateTime, "second"), (updated.ID, updated.CreateTime, updated.Remark));

                    var downloaded = new ManualResetEventSlim();
                    helper.DownloadFileCompleted += (s, e) => downloaded.Set();
                    var target = Path.Combine(app.Folder, "down", "device.json");
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    helper.DownLoadFile(updated.FilePath, target);
                    Assert.True(downloaded.Wait(15000));
                    Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));

                    // With the file's MD5 the answer comes gzip-compressed into <file>.ef, which is unpacked to the file.
                    downloaded.Reset();
                    var packed = Path.Combine(app.Folder, "down", "packed.json");
                    helper.DownLoadFile(updated.FilePath, packed, updated.MD5);
                    Assert.True(downloaded.Wait(15000));
                    Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(packed));
                    Assert.Equal(updated.MD5, MD5Helper.GetFileMD5(packed));
                    Assert.False(File.Exists(packed + ".ef"));
                }
                finally
                {
                    if (Directory.Exists(managed)) Directory.Delete(managed, true);
                    File.Delete(Path.Combine("Content", "FileManage", "FileMangementInfo.json"));
                    if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(managed)).Any()) Directory.Delete(Path.GetDirectoryName(managed));
                }
            }
        }

        [Fact]
        public void StaticFiles_Swagger_And_DirectoryListingWhenEnabled()
        {
            var rest = StartRestful($"{{\"Port\":{FreePort()},\"EnableSwagger\":true}}");
            var index = client.GetAsync(Url(rest, "/")).Result;
            Assert.Equal(HttpStatusCode.OK, index.StatusCode);
            Assert.Contains("<title>SCADA_DAQ</title>", index.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.OK, client.GetAsync(Url(rest, "/swagger")).Result.StatusCode);
            var docs = JObject.Parse(client.GetStringAsync(Url(rest, "/swagger/docs/v1")).Result);
            Assert.Equal("Api Guid", (string)docs["info"]["title"]);
            Assert.Contains(((JObject)docs["paths"]).Properties(), p => p.Name.StartsWith("/api/RpcInvoke", StringComparison.OrdinalIgnoreCase));

            // Directory browsing is off: /DownLoad is no listing.
            Assert.Equal(HttpStatusCode.NotFound, client.GetAsync(Url(rest, "/DownLoad/")).Result.StatusCode);

            var browsing = StartRestful($"{{\"Port\":{FreePort()},\"EnableSwagger\":false,\"EnableDirectoryBrowser\":true}}");
            var file = Path.Combine(browsing.ContentFolder, "DownLoad", "listed-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                File.WriteAllText(file, "x");
                var listing = client.GetAsync(Url(browsing, "/DownLoad/")).Result;
                Assert.Equal(HttpStatusCode.OK, listing.StatusCode);
                Assert.Contains(Path.GetFileName(file), listing.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.NotFound, client.GetAsync(Url(browsing, "/swagger")).Result.StatusCode);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void PortTaken_MovesToNextPort_AndStopFreesIt()
        {
            var port = FreePort();
            var blocker = new TcpListener(IPAddress.Any, port);
            blocker.Start();
            RestfulHost rest;
            try
            {
                rest = StartRestful($"{{\"Port\":{port},\"EnableSwagger\":false}}");
            }
            finally
            {
                blocker.Stop();
            }
            Assert.True(rest.Port > port);
            var bound = rest.Port;
            rest.Stop();
            Assert.True(PortIsFree(bound));
        }
    }
}
