using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Appender;

namespace SCADA.CommonLib.LoggerHelper
{
    /// <summary>
    /// 日志助手(log4net)
    /// </summary>
    public static class Logger
    {
        public static ILog CreateLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        public static ILog CreateLogger(Type type)
        {
            return LogManager.GetLogger(type);
        }

        /// <summary>
        /// 所有文件日志输出的文件路径
        /// </summary>
        public static List<string> GetLogFiles()
        {
            return LogManager.GetAllRepositories()
                .SelectMany(t => t.GetAppenders())
                .OfType<FileAppender>()
                .Select(t => t.File)
                .Where(t => !string.IsNullOrEmpty(t))
                .Distinct()
                .ToList();
        }
    }
}
