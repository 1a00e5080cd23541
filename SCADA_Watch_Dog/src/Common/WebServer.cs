/*
 * Runs a self-hosted ASP.NET Web API server on its own thread at the given IP and port, with
 * optional Swagger documentation. Start sets a running flag and launches a thread that builds the
 * configuration, opens the server and then polls the flag once a second. Dispose clears the flag
 * and joins that thread, whose finally block disposes the server. Failures to open the server are
 * written to the console and are not thrown to the caller.
 */
using Newtonsoft.Json;
using Swashbuckle.Application;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.SelfHost;
using Watch_DogCore.Monitor;

namespace Watch_DogCore.Common
{
    public class WebServer:IDisposable
    {
        private readonly string _ip;
        private readonly int _port;
        private readonly bool _enableSwagger;
        /// <summary>
        /// Created, used and disposed only on the server thread.
        /// </summary>
        private HttpSelfHostServer server;
        Thread serverThread;
        /// <summary>
        /// Shared between the caller's thread and the server thread: Start sets it, Dispose clears
        /// it, and the loop in the server thread exits once it is false.
        /// </summary>
        private bool isRunning;

        public WebServer(string ip, int port, bool enableSwagger)
        {
            _ip = ip;
            _port = port;
            _enableSwagger = enableSwagger;
        }

        public void Dispose()
        {
            isRunning = false;
            // The thread is joined, so the host has shut down before Dispose returns, which can
            // take about a second.
            var thread = serverThread;
            serverThread = null;
            // Skipping the join when Dispose runs on the server thread itself keeps the thread
            // from waiting on itself forever.
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        public void Start()
        {
            // A second Start while running starts no second host. After Dispose has cleared the
            // flag, Start can launch a new thread.
            if (isRunning)
                return;

            isRunning = true;
            serverThread = new Thread(() =>
            {
                var config = new HttpSelfHostConfiguration(string.Format("http://{0}:{1}", _ip, _port))
                {
                    HostNameComparisonMode = HostNameComparisonMode.Exact
                };
                // Under Mono a loaded assembly whose types derive from WPF cannot load them; skip such types when looking for controllers
                config.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(t =>
                {
                    // A type counts as a controller only if it is a visible, non-abstract class
                    // implementing IHttpController and its name ends in "Controller". Types that
                    // throw TypeLoadException while being inspected are treated as non-controllers
                    // instead of failing controller discovery.
                    try { return t != null && t.IsClass && t.IsVisible && !t.IsAbstract && typeof(IHttpController).IsAssignableFrom(t) && t.Name.EndsWith("Controller"); }
                    catch (TypeLoadException) { return false; }
                }));


                
                // 添加路由
                config.Routes.MapHttpRoute(
                    name: "DefaultApi",
                    routeTemplate: "api/{controller}/{action}/{id}",
                    defaults: new { id = RouteParameter.Optional }
                );

                var jsonFile = Path.Combine(Directory.GetCurrentDirectory(), "WatchDog.json");
                if (_enableSwagger)
                {
                    config.EnableSwagger(c =>
                    {
                        c.SingleApiVersion("v1", "API Documentation");
                        // Each existing XML documentation file adds its text to the generated
                        // Swagger pages. With no such files, Swagger still lists the API, just
                        // without descriptions.
                        foreach (var path in GetXmlCommentsPaths())
                        {
                            c.IncludeXmlComments(path);
                        }
                    })
                    .EnableSwaggerUi();
                }

                try
                {
                    server = new HttpSelfHostServer(config);
                    // Wait blocks until the listener is open. Failures raised inside the task
                    // arrive wrapped in an AggregateException, so the handler below prints its
                    // innermost message.
                    server.OpenAsync().Wait();
                    Console.WriteLine($"Web API服务已启动: http://{_ip}:{_port}");
                    Console.WriteLine($"Swagger UI: http://{_ip}:{_port}/swagger");
                    // Keeps the thread, and so the server, alive. After Dispose clears the flag,
                    // the loop ends within about one second.
                    while (isRunning)
                    {
                        Thread.Sleep(1000);
                    }
                }
                catch (HttpListenerException ex) // 需要管理员权限
                {
                    Console.WriteLine($"服务器启动失败: {ex.Message}");
                }
                catch (AggregateException ex)
                {
                    Console.WriteLine($"服务器启动失败: {ex.GetBaseException().Message}");
                }
                finally
                {
                    // The server is still null here if its constructor threw.
                    server?.Dispose();
                }
            });

            serverThread.Start();
        }


        /// <summary>
        /// Only files that exist are returned. With one candidate name, the list holds zero or one
        /// path.
        /// </summary>
        private static List<string> GetXmlCommentsPaths()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;


            var pathList = new List<string>();

            // 逐一检查路径是否存在
            var commonPath = Path.Combine(dir, "Watch_Dog.Common.xml");
            if (File.Exists(commonPath)) pathList.Add(commonPath);

            return pathList;
        }
    }
}
