/*
 * Finds device, communication and barcode driver types in the application's assemblies and keeps
 * them as dictionaries keyed by full type name, and lists machine types supplied by the plugin
 * host. Create keeps one shared instance; its constructor stores the runtime and runs Reload,
 * which builds the dictionaries from GetTypes. GetTypes gathers the core assembly, two optional
 * assemblies and the files matching the runtime's name pattern in the base directory and plugin
 * folders. The static GetMachines methods read the shared instance's runtime, so Create must run
 * before them, and they cache each result per machine base type.
 */
using SCADA.Attr;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.Device;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SCADA.CommonLib.Service;
using System.IO;

namespace SCADA_DAQ.Plugin.Machine
{
    public class DeviceHelper
    {
        /// <summary>
        /// Guards only the first creation of the shared instance in Create.
        /// </summary>
        private static object lockObj = new object();
        /// <summary>
        /// 驱动类型实始化
        /// </summary>
        private DeviceHelper(IApp appRuntime)
        {
            AppRuntime = appRuntime;
            // Reload needs AppRuntime, so the assignment above must come first.
            Reload();
        }

        private static DeviceHelper _helper;

        public Dictionary<string, Type> PlcDrives { get; private set; }
        public Dictionary<string, Type> CommWays { get; private set; }
        public Dictionary<string, Type> InstrumentDrivers { get; private set; }
        public Dictionary<string, Type> BarcodeDrives { get; private set; }
        public IApp AppRuntime { get; private set; }

        /// <summary>
        /// Returns the shared instance, building it on the first call; later calls ignore their app
        /// argument and return the first one.
        /// </summary>
        public static DeviceHelper Create(IApp app)
        {
            lock (lockObj)
            {
                if (_helper == null)
                {
                    _helper = new DeviceHelper(app);
                }
            }
            return _helper;
        }

        /// <summary>
        /// Builds an independent instance with its own type dictionaries and does not replace the
        /// shared one returned by GetInstance.
        /// </summary>
        public static DeviceHelper CreateNew(IApp app)
        {
            return new DeviceHelper(app);
        }

        /// <summary>
        /// Returns null until Create has been called.
        /// </summary>
        public static DeviceHelper GetInstance()
        {
            return _helper;
        }

        /// <summary>
        /// 重新加载工厂类型
        /// </summary>
        public void Reload()
        {
            var types = GetTypes<SCADA.BaseDevice>();

            // ToDictionary throws if two loaded types share a full name.
            PlcDrives = types
               .Where(t => !t.IsAbstract && typeof(SCADA.BaseDevice).IsAssignableFrom(t))
               .ToDictionary(t => t.FullName, t => t);


            var comms = GetTypes<SCADA.Comm.BaseComm>();
            // OrderBy is stable and the dictionary is filled in sorted order, so TcpComm (rank 0)
            // comes before SerialComm (rank 1) and every unlisted type (rank 10) comes last in
            // discovery order.
            CommWays = comms.Where(t => !t.IsAbstract && typeof(SCADA.Comm.BaseComm).IsAssignableFrom(t)).OrderBy(t =>
            {
                if (t == typeof(SCADA.Comm.TcpComm)) return 0;
                if (t == typeof(SCADA.Comm.SerialComm)) return 1;
                if (t == typeof(SCADA.Comm.UdpComm)) return 2;
                if (t == typeof(SCADA.Comm.TcpServerComm)) return 3;
                if (t.Name.EndsWith("OpcUaComm")) return 4;
                if (t.Name.EndsWith("OpcDaComm")) return 5;
                if (t == typeof(Comm.RpcComm)) return 6;
                if (t == typeof(Comm.MemoryComm)) return 7;
                else
                    return 10;
            })
                .ToDictionary(t => t.FullName, t => t);

            // Uses the same type list loaded for BaseDevice rather than a separate load, keeping
            // only concrete barcode reader subclasses.
            BarcodeDrives = types
          .Where(t => !t.IsAbstract && typeof(SCADA.BarcodeReader.BarcodeReader).IsAssignableFrom(t))
          .ToDictionary(t => t.FullName, t => t);
        }

        public static bool CommWayIsTcp(Type type)
        {
            // True for both socket-based and RPC-based communication types.
            return typeof(SCADA.Comm.BaseSocketComm).IsAssignableFrom(type) || typeof(SCADA.Comm.BaseRpcComm).IsAssignableFrom(type);
        }

        /// <summary>
        /// Builds one entry per type, in input order; an empty list gives an empty result.
        /// </summary>
        public static List<ClassInfo> GetTypeDesc(List<Type> types)
        {
            var classInfos = new List<ClassInfo>();
            foreach (var type in types)
            {
                var info = new ClassInfo() { ClassType = type, ClassFullName = type.FullName };
                // Passing false reads attributes declared on the type itself, not inherited from a
                // base class.
                var desc = type.GetCustomAttribute<DisplayNameAttribute>(false);
                var des = type.GetCustomAttribute<DescriptionAttribute>(false);
                var com = type.GetCustomAttribute<CompanyAttribute>(false);
                if (desc != null)
                {
                    info.Name = desc.DisplayName;
                }
                else
                {
                    // Without a DisplayName attribute the plain class name is shown.
                    info.Name = type.Name;
                }
                if (des != null)
                {
                    info.Description = des.Description;
                }

                if (com != null)
                {
                    info.CompanyName = com.Name;
                }
                else
                {
                    // Types without a Company attribute are grouped under "Others"; Description
                    // stays unset when no Description attribute exists.
                    info.CompanyName = "Others";
                }
                classInfos.Add(info);
            }
            return classInfos;
        }

        /// <summary>
        /// Caches each GetMachines result by base type, so later plugin changes are not seen until
        /// restart.
        /// </summary>
        static Dictionary<Type, List<Type>> MachinesBuffer = new Dictionary<Type, List<Type>>();
        /// <summary>
        /// 获得当前应用设备类型，包含子类型
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetPLCMachineTypes()
        {
            return GetMachines<BasePLCMachine>();
        }

        /// <summary>
        /// 获得当前应用设备类型，包含子类型
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetBarcodeReaderTypes()
        {
            return GetMachines<BaseBarcodeReaderMachine>();
        }

        public static List<Type> GetInstruments()
        {
            return GetMachines<BaseInstrumentMachine>();
        }

        public static List<Type> GetMachines<T>()
        {
            if (MachinesBuffer.ContainsKey(typeof(T)))
            {
                return MachinesBuffer[typeof(T)];
            }

            // Grouping each type by itself removes duplicates while keeping first-seen order;
            // needs Create to have run so _helper is set.
            var lst = _helper.AppRuntime.ServiceHost.GetPluginTypes<T>().ToLookup(t => t, t => t).Select(t => t.Key).ToList();
            MachinesBuffer.Add(typeof(T), lst);
            return lst;
        }
        /// <summary>
        /// Collects assembly files and passes them to ReflectionHelper to find types for T.
        /// </summary>
        List<Type> GetTypes<T>()
        {
            var dllDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // These names are resolved against BaseDirectory, not the working directory.
            var dlls = new List<FileInfo>
            {
                new FileInfo(Path.Combine(dllDir.FullName, "SCADA.dll"))
            };
            // The two optional assemblies are added only when present, after the required core
            // one.
            if (File.Exists(Path.Combine(dllDir.FullName, "SCADA.ExDrive.dll")))
            {
                dlls.Add(new FileInfo(Path.Combine(dllDir.FullName, "SCADA.ExDrive.dll")));
            }
            if (File.Exists(Path.Combine(dllDir.FullName, "SCADA.OpcUa.dll")))
            {
                dlls.Add(new FileInfo(Path.Combine(dllDir.FullName, "SCADA.OpcUa.dll")));
            }
            dlls.AddRange(dllDir.GetFiles(AppRuntime.RuntimeInfo.DllNameMatch));

            // A null PuginPaths is treated as empty.
            foreach (var path in (AppRuntime.RuntimeInfo.PuginPaths ?? "").Split(';').Where(t => !string.IsNullOrEmpty(t?.Trim())))
            {
                var pluginDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                if (Directory.Exists(pluginDll))
                {
                    // Each non-empty entry of the semicolon-separated plugin path list is resolved
                    // against the base directory; folders that do not exist are skipped.
                    dlls.AddRange(new DirectoryInfo(pluginDll).GetFiles(AppRuntime.RuntimeInfo.DllNameMatch ?? ""));
                }
            }

            // Files are grouped by file name and only the first path per name is kept, so a
            // base-directory copy wins over one with the same name in a plugin folder.
            return ReflectionHelper.GetTypes<T>(dlls.ToLookup(t => t.Name, t => t.FullName).Select(t => t.FirstOrDefault()));
        }


    }

    public class ClassInfo : ClassDescription
    {
        public string CompanyName { get; set; }
    }
}
