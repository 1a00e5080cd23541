/*
 * Builds the OWIN pipeline that RESTfulService starts: Web API with CORS, an optional Swagger UI,
 * three route templates and JSON-only formatting. In front of it sits a static file server rooted
 * at the Content folder beside the entry assembly. Its switches come from RestfulEnv, so
 * RESTfulService must fill that first. It also records in the runtime info which Content subfolder
 * holds a web front end. The file server is registered before Web API, so a request matching a
 * file never reaches a controller.
 */
using System;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Newtonsoft.Json.Converters;
using Owin;
using System.IO;
using System.Linq;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Cors;
using Swagger.Net.Application;
using SCADA.CommonLib.Helper;

namespace SCADA_DAQ.Plugin.RESTful
{
    public class Startup
    {
        // This code configures Web API. The Startup class is specified as a type
        // parameter in the WebApp.Start method.
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host.
            var httpConfig = new HttpConfiguration();

            httpConfig.EnableCors();
            // Under Mono a plug-in beside the program whose types derive from WPF cannot load; skip such types when looking for controllers
            httpConfig.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(t =>
            {
                // A controller must be a visible, non-abstract class implementing IHttpController
                // whose name ends in Controller.
                try { return t != null && t.IsClass && t.IsVisible && !t.IsAbstract && typeof(IHttpController).IsAssignableFrom(t) && t.Name.EndsWith("Controller"); }
                catch (TypeLoadException) { return false; }
            }));

            if (RestfulEnv.RESTfulServiceConfig.EnableSwagger)
            {
                httpConfig.EnableSwagger(c => c.SingleApiVersion("v1", "Api Guid")).EnableSwaggerUi();
            }
            httpConfig.MapHttpAttributeRoutes();
            httpConfig.Routes.MapHttpRoute("DefaultApi",
                "api/{controller}/{id}",
                new { id = RouteParameter.Optional });

            httpConfig.Routes.MapHttpRoute("RpcApi", "api/{controller}/");

            #region 文件管理路由
            //文件管理路由
            httpConfig.Routes.MapHttpRoute(
                name: "FileFileManage",
                routeTemplate: "{controller}/{action}/{id}",
                defaults: new { controller = "FileManage", id = RouteParameter.Optional }
            );
            #endregion

            // Clearing the XML media types makes JSON the only negotiated format; ?datatype=json
            // asks for it explicitly.
            httpConfig.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
            httpConfig.Formatters.JsonFormatter.MediaTypeMappings.Add(new QueryStringMapping("datatype", "json",
                "application/json"));
            // Dates serialize to the second, with no time zone or fractional part.
            httpConfig.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new IsoDateTimeConverter {
                DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
            });

            //静态文件服务
            string configPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            configPath = Path.Combine(configPath, "Content").Replace("\\", "/");

            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }

            // The first subfolder, in enumeration order, holding index.html becomes WWWRoot; only
            // its folder name is stored.
            if (Directory.Exists(configPath))
            {
                var rootFolder = new DirectoryInfo(configPath);
                foreach (var item in rootFolder.GetDirectories())
                {
                    if (item.GetFiles().Any(t => t.Name == "index.html"))
                    {
                        RestfulEnv.AppRunTime.RuntimeInfo.WWWRoot = item.Name;
                        break;
                    }
                }
            }

            // URL paths map directly under Content: /x/index.html reads Content/x/index.html, and
            // with default files /x/ serves it too.
            var fileSystem = new PhysicalFileSystem(configPath);
            var fileServerOptions = new FileServerOptions
            {
                EnableDefaultFiles = true,
                FileSystem = fileSystem,
                StaticFileOptions =
                {
                    FileSystem = fileSystem,
                    //无此配置Chrome无法拿到图片资源【MIMEType爬虫】
                    ServeUnknownFileTypes = true,
                }
            };


            // Browsing is limited to Content/DownLoad, mounted at /DownLoad, while files remain
            // served from all of Content.
            if (RestfulEnv.RESTfulServiceConfig.EnableDirectoryBrowser)
            {
                //文件目录浏览【文件下载】
                fileServerOptions.EnableDirectoryBrowsing = true;
                var engineFullPath = Path.Combine(configPath, "DownLoad");
                FileHelper.EnsureDirectoryExist(engineFullPath + "/");
                fileServerOptions.DirectoryBrowserOptions.FileSystem  = new PhysicalFileSystem(engineFullPath);
                fileServerOptions.DirectoryBrowserOptions.RequestPath = new Microsoft.Owin.PathString("/DownLoad");
            }
            // A global policy allowing any origin, header and method, applied on top of the
            // attribute-based CORS enabled earlier.
            httpConfig.EnableCors(new EnableCorsAttribute("*", "*", "*"));
            appBuilder.UseFileServer(fileServerOptions);

            // Web API comes last, so it only receives requests the file server did not answer.
            appBuilder.UseWebApi(httpConfig);
        }

    }
}
