using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.Core.AutoUpdater
{
    /// <summary>
    /// 自动更新配置: the local UpdateConfiguration.xml beside the program, and the same document the
    /// update server keeps under Updates\&lt;AppName&gt;\ (also sent as JSON on the DAQ_Update topic).
    /// </summary>
    public class UpdateConfiguration
    {
        /// <summary>
        /// 本地配置文件路径
        /// </summary>
        public static string ConfigurationPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateConfiguration.xml");

        /// <summary>
        /// 更新服务器地址 (the file service, ending with '/')
        /// </summary>
        public string Server { get; set; }

        public string AppName { get; set; }

        /// <summary>
        /// 启动程序
        /// </summary>
        public string StartUpPath { get; set; }

        public string ClientVersion { get; set; }

        public string MainFileVersion { get; set; }

        /// <summary>
        /// 更新内容
        /// </summary>
        public string UpdateContent { get; set; }

        public bool NeedResetDataBase { get; set; }

        public List<string> FileList { get; set; } = new List<string>();

        [XmlIgnore]
        public string FilePath { get; set; } = ConfigurationPath;

        /// <summary>
        /// Reads the configuration at path; without a file the server is the application's web host file service.
        /// </summary>
        public static UpdateConfiguration Load(string path, IApp app)
        {
            UpdateConfiguration configuration = null;
            if (File.Exists(path))
            {
                using (var stream = File.OpenRead(path))
                {
                    configuration = (UpdateConfiguration)new XmlSerializer(typeof(UpdateConfiguration)).Deserialize(stream);
                }
            }
            configuration = configuration ?? new UpdateConfiguration();
            configuration.FilePath = path;
            if (string.IsNullOrEmpty(configuration.Server))
            {
                configuration.Server = app?.SystemConfig?.WebHost?.TrimEnd('/') + "/FileManage/";
            }
            return configuration;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(UpdateConfiguration)).Serialize(stream, this);
            }
        }
    }
}
