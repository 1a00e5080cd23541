/*
 * Static user-settings store backed by one XML file whose root element holds one child element per
 * setting name. Reads go through the configValues cache and fall back to the loaded document; a
 * missing or unreadable value is replaced by the caller's default, which is also queued for
 * saving. Writes update the cache, queue a key/value item and restart a 100 ms one-shot timer, so
 * a burst of writes is saved together by SaveTime_Elapsed. That handler applies the queued items
 * to the document, sorts the settings by name and writes the file through a backup copy. The
 * static constructor calls Create before first use, and Create can be called again to reload from
 * another path.
 */
using SCADA.CommonLib.Helper;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;

namespace SCADA.CommonLib
{
    public class XmlUserConfig
    {
        private static XDocument xmlDoc;
        private static XElement rootNode;
        /// <summary>
        /// Cache of values already read or written, keyed by setting name. It is never cleared, so
        /// reloading through Create keeps the cached values.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> configValues = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Pending writes in call order; several entries may share a key, and the last one wins at
        /// save time.
        /// </summary>
        private static readonly ConcurrentQueue<UserConfigItem> writeBuffer = new ConcurrentQueue<UserConfigItem>();
        private static DateTime lastSaveTime=DateTime.Now;
        private static System.Timers.Timer saveTime;

        public static event EventHandler<System.EventArgs> UserConfigSaved;
        public static event EventHandler<EventArgs> UserConfigSaveFailed;

        private static string ConfigFile
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserConfig.xml");
            }
        }

        public static void Create()
        {
            Create(ConfigFile);
        }

        public static void Create(string configSavePath)
        {
            var xmlDocLoaded = false;
            try
            {
                // Saving copies the file to .bak, writes the file and then deletes .bak, so a
                // leftover .bak means a save did not finish. That is why the backup is preferred
                // over the main file.
                var backupPath = configSavePath + ".bak";
                if (File.Exists(backupPath))
                {
                    xmlDoc = XDocument.Load(backupPath);
                    xmlDocLoaded = true;
                }
                else if (File.Exists(configSavePath))
                {
                    xmlDoc = XDocument.Load(configSavePath);
                    xmlDocLoaded = true;
                }
            }
            catch (Exception e)
            {
                // A load error leaves xmlDocLoaded false, so an empty document is used instead.
                Trace.Fail($"用户配置加载失败,错误信息:{e}");
            }
            if (!xmlDocLoaded)
            {
                xmlDoc = new XDocument(new XElement("root"));
            }
            rootNode = xmlDoc.Element("root");
            // The timer is created once; later Create calls reuse it and its handler.
            if (saveTime == null)
            {
                saveTime = new System.Timers.Timer(100) {  AutoReset=false};
                saveTime.Elapsed += SaveTime_Elapsed;
            }
        }

        [Obsolete("请使用Create进行构造")]
        static XmlUserConfig()
        {
            // Runs before the first use of any static member, so the default file is loaded even
            // if Create is never called.
            Create(ConfigFile);
        }

        private static void SaveTime_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The timer fires 100 ms after the last write restarted it, and lastSaveTime is
                // set just before that restart, so this check normally holds. If it does not,
                // nothing is saved and the queue waits for the next write to restart the timer.
                if ((DateTime.Now - lastSaveTime).TotalMilliseconds > 50)
                {
                    Trace.WriteLine($"start userconfig save {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
                    // Locking xmlDoc keeps GetUserCfg from reading the document while it is being
                    // rewritten.
                    lock (xmlDoc)
                    {
                        var paraMap = new Dictionary<string, object>();
                        // Queued items are collapsed per key, so A=1, B=x, A=2 leaves A=2 and B=x.
                        while (writeBuffer.TryDequeue(out var item))
                        {
                            if (paraMap.ContainsKey(item.Key))
                            {
                                paraMap[item.Key] = item.Value;
                            }
                            else
                            {
                                paraMap.Add(item.Key, item.Value);
                            }
                        }
                        foreach (var item in paraMap)
                        {
                            string name = item.Key;
                            var val = item.Value;
                            var node = rootNode.Element(name);
                            if (node == null)
                            {
                                node = new XElement(name);
                                rootNode.Add(node);
                            }

                            // Null, primitives and strings are stored as element text, with null
                            // becoming empty. Other values replace the element's children with one
                            // serialized child, which is what GetUserCfg reads back.
                            if (val == null || val.GetType().IsPrimitive || val.GetType() == typeof(string))
                            {
                                node.Value = Convert.ToString(val);
                            }
                            else
                            {
                                node.RemoveNodes();
                                node.Add(val.ToXElement(null));
                            }
                        }
                        // Children are re-added in name order, so the file lists settings
                        // alphabetically whatever the write order was.
                        var sortedNode = rootNode.Elements().OrderBy(t => t.Name.LocalName).ToList();
                        rootNode.RemoveNodes();
                        rootNode.Add(sortedNode);

                        // The file written is always ConfigFile in the application base directory.
                        // The old file is copied to .bak first, and the backup is deleted only
                        // after Save succeeds. A failure is caught below and traced, and
                        // UserConfigSaved is then not raised.
                        FileHelper.EnsureDirectoryExist(ConfigFile);
                        var backupFile = ConfigFile + ".bak";
                        if (File.Exists(ConfigFile))
                        {
                            File.Copy(ConfigFile, backupFile, true);
                        }
                        xmlDoc.Save(ConfigFile);
                        if (File.Exists(backupFile))
                        {
                            FileHelper.DeleteFile(backupFile);
                        }
                        Console.WriteLine($"completed userconfig save {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}");
                        UserConfigSaved?.Invoke(null,null);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// 获取
        /// </summary>
        public static T GetUserCfg<T>(string cfgName, T defaultValue)
        {
            // Cached values are returned without reading the document. The cast needs the same T
            // that was used when the value was cached; for example, caching an int and reading it
            // as long throws InvalidCastException.
            if (configValues.ContainsKey(cfgName))
            {
                return ((T)configValues[cfgName]);
            }
            lock (xmlDoc)
            {
                var node = rootNode.Element(cfgName);
                var val = default(T);
                if (node != null)
                {
                    // Primitives and strings are parsed from the element text. A parse failure
                    // leaves default(T), which is cached and returned instead of defaultValue; for
                    // example, text "abc" read as int gives 0.
                    if (typeof(T).IsPrimitive || typeof(T) == typeof(string))
                    {
                        string strVal = node.Value;
                        try
                        {
                            val = (T)Convert.ChangeType(strVal, typeof(T));
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        // Other types, including decimal and DateTime, are deserialized from the
                        // element's first child. A missing child, a failure or a null result
                        // writes defaultValue back and returns it.
                        var isOk = false;
                        try
                        {
                            var firstNode = node.Elements().FirstOrDefault();
                            if (firstNode != null)
                            {
                                val = XmlHelper.NodeToObj<T>(firstNode.ToString(), null);
                                if (val != null)
                                {
                                    isOk = true;
                                }
                            }
                        }
                        catch (Exception) { }
                        if (!isOk)
                        {
                            SetUserCfg(cfgName, defaultValue, true);
                            return defaultValue;
                        }
                    }
                }
                else
                {
                    // A setting absent from the file is created with defaultValue and queued, so
                    // the next save adds it.
                    SetUserCfg(cfgName, defaultValue, true);
                    return defaultValue;
                }
                configValues.AddOrUpdate(cfgName, val, (oldkey, oldval) => val);
                return val;
            }
        }

        /// <summary>
        /// 设置指定配置项
        /// </summary>
        public static void SetUserCfg<T>(string cfgName, T value)
        {
            // Reading first creates the setting with this value if it is missing. For value types,
            // an unchanged value then ends here without queuing a save.
            var oldVal = GetUserCfg(cfgName, value);
            if (typeof(T).IsValueType)
            {
                if (oldVal != null && oldVal.Equals(value))
                {
                    return;
                }
            }

            SetUserCfg(cfgName, value, false);
        }

        private static void SetUserCfg<T>(string cfgName, T value, bool isNewNode)
        {
            // A write is queued when the node is new, T is a class other than string, the name is
            // not cached, or the cached value differs by object.Equals. Because of the class rule,
            // objects changed in place are always saved.
            if (isNewNode || (typeof(T).IsClass && typeof(T) != typeof(string)) ||
                 (configValues.ContainsKey(cfgName) && configValues[cfgName] == null && value != null) || !configValues.ContainsKey(cfgName) || !Equals(configValues[cfgName], value))
            {
                configValues.AddOrUpdate(cfgName, value, (oldkey, oldval) => value);
                writeBuffer.Enqueue(new UserConfigItem() { Key = cfgName, Value = value });
                // Each queued write restarts the timer, so writes at 0, 40 and 80 ms lead to one
                // save about 100 ms after the last.
                lastSaveTime = DateTime.Now;
                lock (saveTime)
                {
                    saveTime.Stop();
                    saveTime.Start();
                }
            }
        }

        public static void SetEncryptCfg<T>(string cfgName, T value)
        {
            object val = value;
            if (value == null)
            {
                val = "";
            }
            // The value is serialized, encrypted with AESHelper and stored as an ordinary string
            // setting; null is serialized as an empty string.
            SetUserCfg(cfgName, AESHelper.Encrypt(val.Serializer(), "YOUR_16_CHAR_KEY"));
        }

        public static T GetEncyptCfg<T>(string cfgName, T defaultValue)
        {
            // Reading with an empty default also creates an empty entry for a missing name. An
            // empty value, or one that deserializes to null, yields defaultValue.
            var encyptVal = GetUserCfg(cfgName, "");
            if (encyptVal.Length > 0)
            {
                var decryptVal = AESHelper.Decrypt(encyptVal, "YOUR_16_CHAR_KEY");
                var valObj = decryptVal.Deserialize<T>();
                if (valObj != null)
                {
                    return valObj;
                }
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// Key/value pair queued by SetUserCfg and applied to the document at the next save.
    /// </summary>
    internal class UserConfigItem
    {
        [XmlElement]
        public object Value { get; set; }

        public string Key { get; set; }

        [XmlAnyAttribute]
        public string Desc { get; set; }
    }
}
