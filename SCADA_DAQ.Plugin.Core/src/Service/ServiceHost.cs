/*
 * Hosts the application's plugin services. It compiles or reloads the C# scripts under the
 * CSScript folder, loads the entry, script and plugin assemblies, and finds every IService type in
 * them. It then starts the enabled rows of the Sys_Service table one at a time in start-sequence
 * order. Start runs LoadScript, then LoadAssembly, then reads the table and launches the services;
 * DisposeResource undoes this in reverse. ServiceCollection, ServiceTypes and RefAssemblys hold
 * the state that later lookups and the service-management RPC methods use, so those return empty
 * results until Start has run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.Win32;
using Quartz;
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Helper.WebHelper;
using SCADA.CommonLib.LoggerHelper;
using SCADA.CommonLib.Service;

namespace SCADA_DAQ.Plugin.Core.Service
{
    public class ServiceHost : IServiceHost
    {                        
       private readonly log4net.ILog log = Logger.CreateLogger(typeof(ServiceHost));
        /// <summary>
        /// Keyed by the service's display name, not its type. A second service with the same name
        /// is started but not added here, because StartService uses TryAdd.
        /// </summary>
        public ConcurrentDictionary<string, IService> ServiceCollection { get; private set; } = new ConcurrentDictionary<string, IService>();
        /// <summary>
        /// Keyed by type FullName. Rebuilt by each Start and matched against each row's
        /// ServiceType_Str.
        /// </summary>
        public Dictionary<string, Type> ServiceTypes { get; private set; }=new Dictionary<string, Type>();

        private static ServiceHost _instance;

        private List<Assembly> RefAssemblys { get; set; }

        public static ServiceHost Instance
        {
            // Created on first access. The private constructor leaves AppRuntime unset, so
            // Start(IApp) or the AppRuntime setter must run before ServiceTable or LoadAssembly
            // are used.
            get => _instance ?? (_instance = new ServiceHost());
            private set => _instance = value;
        }

        public IApp AppRuntime { get; set; }

        private ITable _sys_Service;
        public ITable ServiceTable
        {
            get
            {
                // Created on first access from the local application database, with table
                // "Sys_Service" and key column "ID". If LocalAppDB is null, this returns null and
                // the next access tries again.
                return _sys_Service?? (_sys_Service = AppRuntime.RuntimeInfo.LocalAppDB?.CreateTable("ID","Sys_Service"));
            }
        }

        private Assembly ScriptAssembly { get; set; }

        /// <summary>
        /// Returns default when the name is absent. The cast throws InvalidCastException if the
        /// named service is not a T.
        /// </summary>
        public T GetService<T>(string serviceName) where T : IService => ServiceCollection.ContainsKey(serviceName) ? (T)ServiceCollection[serviceName] : default(T);

        /// <summary>
        /// Returns the first match in the concurrent dictionary's enumeration order. That order is
        /// not the start order, so with several services of type T the result is not fixed.
        /// </summary>
        public T GetService<T>() where T : IService => this.ServiceCollection.Values.OfType<T>().FirstOrDefault<T>();
        private ServiceHost()
        {
        }
        private void LoadScript()
        {
            //默认第一次加载已经编译好的脚本集
            //当脚本目录下面已经有源代码没有编译果
            //实时编译代码并且重新启动应用程序
            try
            {
                //跟路径没有支持CS文件
                string scriptFilesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CSScript");

                // The four subfolders are created on every start, even when they contain no
                // scripts.
                FileHelper.EnsureDirectoryExist(Path.Combine(scriptFilesPath, "Jobs", ""));
                FileHelper.EnsureDirectoryExist(Path.Combine(scriptFilesPath, "Services", ""));
                FileHelper.EnsureDirectoryExist(Path.Combine(scriptFilesPath, "Models", ""));
                FileHelper.EnsureDirectoryExist(Path.Combine(scriptFilesPath, "Machines", ""));


                if (!Directory.Exists(scriptFilesPath))
                    return;
                // Sorting by path keeps the fingerprint below stable for the same set of files.
                var CSFiles = Directory.GetFiles(scriptFilesPath, "*.cs", SearchOption.AllDirectories).OrderBy(t=>t).ToList();

                if (CSFiles.Count <= 0)
                    return;
                string folderMD5 = "";
                foreach (var file in CSFiles)
                {
                    folderMD5 += MD5Helper.GetFileMD5(file);
                }
                // The fingerprint is the first 6 hex characters of an MD5 taken over the
                // concatenated per-file MD5 strings. Any change to a file's content, or a file
                // added or removed, changes it.
                folderMD5 = MD5Helper.ToMD5(folderMD5).Substring(0, 6);


                //检查文件夹下面是否有动态链接文件 加载已经存在的动态链接库

                var dliHashFile = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "SCADA_DAQ.CSScript.*.dll").OrderBy(t => t).FirstOrDefault<string>();

                if (dliHashFile != null)
                {
                    // Reads the fingerprint out of the DLL name. For
                    // "SCADA_DAQ.CSScript.240101120000.a1b2c3.dll", GetFileNameWithoutExtension
                    // gives "SCADA_DAQ.CSScript.240101120000.a1b2c3". GetExtension then gives
                    // ".a1b2c3", and Trim gives "a1b2c3". If that equals folderMD5, the cached
                    // build is loaded and compiling is skipped.
                    if (Path.GetExtension(Path.GetFileNameWithoutExtension(dliHashFile)).Trim('.') == folderMD5)
                    {
                        ScriptAssembly = Assembly.LoadFrom(dliHashFile);
                        return;
                    }
                    else
                    {
                        //删除旧文件
                        FileHelper.DeleteFile(dliHashFile);
                    }
                }

                // The output name follows the pattern parsed above, a time stamp and then the
                // fingerprint, so the next start can reuse this build.
                Assembly assembly = RoslynHelper.GenerateAssemblyFromCode(CSFiles, "SCADA_DAQ.CSScript." +
                    $"{DateTime.Now.Format("yyMMddHHmmss")}.{folderMD5}.dll",
                    out IEnumerable<Microsoft.CodeAnalysis.Diagnostic> errorDiagnostics);
                // When diagnostics are returned, each one becomes a row of a Markdown-style table
                // in the log. Roslyn positions are zero-based, so line and column get +1 to match
                // editor numbering.
                if(errorDiagnostics!=null)
                {
                    var errorBuld = new StringBuilder();
                    
                    errorBuld.AppendFormat("|{0}\t|{1}\t|{2}\t|{3}\t|{4}|\r\n", "代码", "说明", "文件", "行", "位置");
                    errorBuld.AppendFormat("|---|---|---|---|---|\r\n");
                    foreach (var item in errorDiagnostics)
                    {
                       int line = item.Location.GetLineSpan().StartLinePosition.Line+1;
                        int column = item.Location.GetLineSpan().StartLinePosition.Character+1;
                        var errfileSource = item.Location.GetLineSpan().Path;

                        errorBuld.AppendFormat("|{0}\t|{1}\t|{2}\t|{3}\t|{4}|\r\n", item.Id, item.GetMessage(), errfileSource, line, column);
                    }
                    log.Error("脚本编译错误:\r\n" + errorBuld.ToString());
                }
                // Runs whether or not diagnostics were logged. If an exception is thrown, the
                // catch below leaves ScriptAssembly at its previous value.
                ScriptAssembly = assembly;
            }
            catch (Exception ex)
            {
                //当出现编译错误的时候不更新DLL
              

                log.Error($"脚本加载错误:\r\n{ex}");
            }
        }
        private void LoadAssembly()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase.Replace("file:///", ""));

            // Order of the list: the entry assembly, the script assembly, then the DLL files
            // below. Type lookups in GetPluginTypes search this list.
            List<Assembly> refAssemblys = new List<Assembly>();
           
            //程序入口集
            if (Assembly.GetEntryAssembly() != null)
                refAssemblys.Add(Assembly.GetEntryAssembly());

            //脚本集
            if (ScriptAssembly != null)
                refAssemblys.Add(ScriptAssembly);

            if (string.IsNullOrEmpty(path))
                path = AppDomain.CurrentDomain.BaseDirectory;

            //程序集
            List<FileInfo> dllFiles = new List<FileInfo>();

            //加载顶级应用程序集
            dllFiles.AddRange(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).GetFiles(AppRuntime.RuntimeInfo.DllNameMatch));

            //将公共类库插入到列表中
            dllFiles.Add(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SCADA.CommonLib.dll")));



            // PuginPaths is a semicolon-separated list of folders relative to the base directory.
            // Blank entries and folders that do not exist are skipped.
            foreach (var item in (AppRuntime.RuntimeInfo.PuginPaths ?? "").Split(';').Where(t => !string.IsNullOrEmpty(t?.Trim())))
            {
                //有些项目将编译生成的dll置于子目录，这里加载子目录下的DLL
                string dllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, item);
                if (Directory.Exists(dllPath))
                    dllFiles.AddRange(new DirectoryInfo(dllPath).GetFiles(AppRuntime.RuntimeInfo.DllNameMatch ?? ""));
            }

            //移除同一文件重复的dll
            dllFiles = dllFiles.ToLookup(t=>t.Name, t => t).Select(t => t.FirstOrDefault<FileInfo>()).ToList();

            foreach (var file in dllFiles)
            {
                try
                {
                 
                    // A DLL that fails to load is traced and skipped, so one bad plugin does not
                    // stop the others from loading.
                    Assembly assembly = Assembly.LoadFrom(file.FullName.Replace("\\", "/"));
                    refAssemblys.Add(assembly);
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"插件:{file} 文件加载失败 {ex}");
                }
            }
            RefAssemblys = refAssemblys;
        }

        public bool Start(IApp app)
        {
            // AppRuntime must be set before Start, which needs it for ServiceTable and the DLL
            // search pattern.
            AppRuntime = app;
           return Start();
        }

        public bool Start()
        {
            #region 启动服务
            // Clearing the flag allows the next Stop to dispose again.
            isDisposed = false;
            try
            {

                //动态加击脚本
                LoadScript();
             
                //动态加载程序集
                LoadAssembly();
               
                int minWorker;
                int minIOC;
                ThreadPool.GetMinThreads(out minWorker, out minIOC);
                ThreadPool.SetMinThreads(64, 64);

                // Registers this host with the RPC layer; DisposeResource unregisters it.
                RpcService.GetInstance().Regiseter(this);


                List<Task> tasks = new List<Task>();
                
                var serviceModels = ServiceTable.GetData<ServiceModel>()
                    ?.OrderBy(t => t.StartSquence_Int);
                // ToDictionary throws if two loaded assemblies define a service type with the same
                // FullName. The catch then logs it and Start returns false.
                ServiceTypes = this.GetPluginTypes<IService>().ToDictionary(t=>t.FullName);

                if (serviceModels == null)
                {
                    // Returns before any service is started, but after RPC registration has
                    // already happened.
                    return false;
                }

                foreach (var model in serviceModels)
                {
                    //检查是否允许启动
                    if (model.IsEnable_Bit)
                    {
                        //根据服务器类型查找到
                        if (ServiceTypes.ContainsKey(model.ServiceType_Str))
                        {
                            // Waiting on each task before the next one makes startup sequential,
                            // in StartSquence_Int order. A service can therefore rely on services
                            // with a lower sequence already being in ServiceCollection.
                            var task = Task.Factory.StartNew(StartService, model);
                            tasks.Add(task);
                            //如果顺序启动的
                            task.Wait();
                        }
                        else
                        {
                            //执行到这里程序集可能没有加载到类型
                            model.ServiceMessage_Str = "没有找到 " + model.ServiceName_Str + ":" + model.ServiceType_Str;
                            log.Warn(model.ServiceMessage_Str);
                        }
                        // StartService sets the message to null on success and to the exception
                        // text on failure. So a non-empty message marks the row as failed, whether
                        // the type was missing or the start threw.
                        if (!string.IsNullOrEmpty($"{model.ServiceMessage_Str}"))
                            model.ServiceState_Str = "启动失败";
                    }
                }
                // Writes back only state, start time and message, keyed by ID. Disabled rows are
                // written with their values unchanged.
                Task.WaitAll(tasks.ToArray());
                ((BaseTable)ServiceTable).Update(serviceModels, t => new { t.ID }, t => new { t.ServiceState_Str, t.StartTime_Dt, t.ServiceMessage_Str });
                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return false;
            #endregion
        }

       
        private void StartService(object serviceObj)
        {
            var model = (ServiceModel)serviceObj;
            Stopwatch watch = null;

            try
            {
                log.Debug($"服务ID:{model.ID} ,类型:{model.ServiceType_Str} 开始启动");

                watch = new Stopwatch();
                watch.Start();
                // The key exists, because Start only queues models whose type is in ServiceTypes.
                Type type = ServiceTypes[model.ServiceType_Str];

                // A singleton (a static Instance or GetInstance() of its own type) is started as that
                // one object, so callers holding it use the started service.
                IService serviceInstance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as IService
                    ?? type.GetMethod("GetInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)?.Invoke(null, null) as IService;

                //构造函数查找
                var constructors = type.GetConstructors(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                ConstructorInfo constructor = null;
             
                // Looks for a parameterless constructor, public or not.
                foreach (var item in constructors)
                {
                    var parameter = item.GetParameters();

                    if (parameter.Length is 0)
                    {
                        constructor = item;
                        break;
                    }
                }

                if (default(ConstructorInfo) == constructor)
                {
                    //父类当中是否存在泛型参数的定义
                    Type baseType = type.BaseType;

                    // Services without a parameterless constructor must derive from a generic base
                    // whose first type argument is the config type. The config is deserialized
                    // from ServiceConfig_Str, or a default instance is used when that yields null,
                    // and it is passed to the constructor. In this branch a singleton found above
                    // is replaced by a new instance.
                    if (baseType.IsGenericType)
                    {
                        Type configType = baseType.GetGenericArguments()[0];

                        var config = JsonHelper.JsonDeserialize(model.ServiceConfig_Str, configType) ?? Activator.CreateInstance(configType);

                        serviceInstance = (IService)Activator.CreateInstance(type, config);
                    }
                    else
                    {
                        throw new NotSupportedException("Service " + model.ServiceType_Str + " 没有默认构造函数");
                    }

                }
                else
                {

                    // A singleton found above is used in preference to creating a new instance.
                    serviceInstance = serviceInstance ?? (IService)constructor.Invoke(null);

                    // Only services that report a ConfigType get a ServiceConfig. It is
                    // deserialized from the row, or newly created when that yields null.
                    if (serviceInstance?.ConfigType is Type servConfigType)
                    {
                        serviceInstance.ServiceConfig = (ObservableObject)(JsonHelper.JsonDeserialize(model.ServiceConfig_Str, serviceInstance.ConfigType)
                            ?? Activator.CreateInstance(serviceInstance.ConfigType));
                    }
                }

                // Identity and runtime are set before Start so the service can use them while
                // starting. StartSeq is set only after Start and is used by DisposeResource for
                // stop order.
                serviceInstance.AppRuntime = AppRuntime;
                serviceInstance.ServiceId = model.ID.ToString();
                serviceInstance.ServiceName = model.ServiceName_Str;
                serviceInstance.Start();
                serviceInstance.StartSeq = model.StartSquence_Int;
                model.ServiceState_Str = "启动成功";
                model.ServiceMessage_Str = null;
                this.ServiceCollection.TryAdd(serviceInstance.ServiceName, serviceInstance);
                watch.Stop();
                log.Debug($"服务ID:{model.ID},名称:{model.ServiceName_Str},类型:{model.ServiceType_Str} 启动成功,耗时:{watch.Elapsed}");
            }
            catch (Exception ex)
            {

                log.Warn($"服务ID:{model.ID},名称:{model.ServiceName_Str},类型:{model.ServiceType_Str} 启动失败:{ex.Message}");

                //记录启动失败的服务
                log.Error(ex);
                // The full exception text is stored so the caller marks the row as failed and the
                // table shows why.
                model.ServiceMessage_Str = ex.ToString();

            }
            finally
            {
                watch?.Stop();
            }

            // Set after either outcome, so the start time is recorded for failed services too.
            model.StartTime_Dt = DateTime.Now;
        }

        private bool? GetTSState()
        {
            try
            {
                var tsKey = Registry.LocalMachine;
                foreach (var sKey in new string[] { @"SYSTEM", @"CurrentControlSet", "Control", "Terminal Server", "" })
                {
                    if (tsKey != null)
                    {
                        tsKey = tsKey.OpenSubKey(sKey);
                    }
                }

                if (tsKey != null)
                    return (int)tsKey.GetValue("fDenyTSConnections") == 0;
            }
            catch (Exception ex) { }

            return null;
        }

        public bool Stop()
        {
            // The flag makes Stop dispose only once per start (Start clears it). Restart calls
            // DisposeResource directly and neither checks nor resets this flag.
            if (!isDisposed)
            {
                isDisposed = true;
                DisposeResource();
            }

            return true;
        }

        public bool Paused()
        {
            return true;
        }
        public bool Resume()
        {
            return true;
        }
        private bool isDisposed;



        public bool Restart()
        {
           
            // Stops and clears everything, then starts again from the scripts, assemblies and
            // table, so edits saved through EditService take effect here. The result is true
            // whatever Start returned.
            DisposeResource();
            //强制等待1s 确保下线完成
            Thread.Sleep(1000);
            Start();
            return true;
        }
        private bool DisposeResource()
        {
            // Sorted ascending by StartSeq and walked backwards, so services stop in reverse start
            // order. For example, sequences 1, 2 and 5 stop as 5, 2, 1.
            var services = ServiceCollection.Values.OrderBy(t => t.StartSeq).ToList();
            for (var i = services.Count - 1; i >= 0; i--)
            {
                var service = services[i];
                // Each Stop is guarded separately, so one failing service does not keep the rest
                // from stopping.
                try
                {
                  log.Debug($"服务ID:{service.ServiceId},名称:{service.ServiceName} is Stopping");
                    service.Stop();
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
                service = null;
            }

            ServiceCollection.Clear();
            // After this, GetPluginTypes finds no types until the next Start reloads the
            // assemblies.
            RefAssemblys.Clear();

            //退出宿主的时候需要注销掉
            RpcService.GetInstance().UnRegister(this);
            //使用Rpc的时候占用系统内存，这里清理缓冲
            RpcService.GetInstance().ClearCache();

            return true;
        }

        /// <summary>
        /// Searches only RefAssemblys, as filled by LoadAssembly during Start.
        /// </summary>
        public List<Type> GetPluginTypes<T>() => ReflectionHelper.GetTypes<T>(this.RefAssemblys);

        [Obsolete]
        public List<Type> GetPluginTypes<T>(string basePath) => ReflectionHelper.GetTypes<T>(this.RefAssemblys);

        #region Service管理

        public CommonQueryPage GetServiceQueryPage()
        {
          
            // The page's service-type choices are the BaseService types found through the
            // runtime's service host.
            ServiceModel service = new ServiceModel { ServiceTypeSrc = ClassDescription.GetClassDescriptions(
                AppRuntime.ServiceHost.GetPluginTypes<BaseService>()) };
            
            var result = CommonQueryPage.CreatePage<ServiceQuery, ServiceModel>(new ServiceQuery(), service);
            result.PageConfig.PageTitle = "服务模组";
            result.PageConfig.CanAddNew = true;
            result.PageConfig.CanDelete = true;
            result.PageConfig.CanEdit = true;
            return result;
        }

        public RpcResponse<QueryResult<ServiceModel>> GetServiceConfig(ServiceQuery serviceQuery)
        {
            serviceQuery.SourceTable = ServiceTable as BaseTable;
            // Runs the query against Sys_Service and blocks the calling thread until the
            // asynchronous query finishes.
            return serviceQuery.GetQueryResult<ServiceModel>().GetAwaiter().GetResult();
        }

        public RpcResponse<ExecuteResult> EditService(ServiceModel service)
        {
            // A non-empty Error from the model rejects the edit without touching the database.
            var error = service.Error;
            if (string.IsNullOrEmpty(error))
            {
                // ID 0 marks a new row to insert. Otherwise only the listed columns are updated,
                // so runtime fields such as state and start time stay as they are.
                if (service.ID == 0)
                    return AppRuntime.RuntimeInfo.LocalAppDB.Insert(service);
                else
                    return AppRuntime.RuntimeInfo.LocalAppDB.Update(new List<ServiceModel>() { service }, t => new { t.ServiceConfig_Str, t.ServiceDescribe_Str, t.ServiceName_Str, t.ServiceType_Str, t.StartSquence_Int, t.StartDelay_Int, t.IsEnable_Bit });
            }
            else
                return new ExecuteResult() { IsSucceed = false, ErrorMessage = error };
        }
        public RpcResponse<bool> DeleteService(List<ServiceModel> services)
        {
            // True when at least one row was deleted, matched by ID.
            return ((BaseDB)AppRuntime.RuntimeInfo.LocalAppDB).BatchDelete(services, t => new { t.ID }) > 0;
        }
        #endregion Service管理


        public RpcResponse<bool> RestartServiceHost()
        {
            // Exposed through the RPC registration made in Start. It returns Restart's result,
            // which is always true.
            return Restart();
        }
      
        private bool ServiceIsRuning()
        {
            return true;
        }
    }
}
