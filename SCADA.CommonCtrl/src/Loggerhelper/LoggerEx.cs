using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace SCADA.CommonCtrl.Loggerhelper
{
    /// <summary>
    /// 把 log4net 的日志同时输出到界面: 表格(CreatLogger)或文本编辑器(PutToAvalonEdit)
    /// </summary>
    public static partial class LoggerEx
    {
        /// <summary>
        /// 界面上最多保留的日志条数/行数, 超过时丢弃最早的
        /// </summary>
        public const int MaxLogCount = 2000;

        private static readonly PatternLayout lineLayout = CreateLayout("%date{yyyy-MM-dd HH:mm:ss,fff} [%thread] %-5level %logger - %message%newline%exception");

        private static PatternLayout CreateLayout(string pattern)
        {
            var layout = new PatternLayout(pattern);
            layout.ActivateOptions();
            return layout;
        }

        /// <summary>
        /// 名为 loggerName 的 logger("" 或 null 为根 logger, 即全部日志)
        /// </summary>
        private static Logger GetLogger(string loggerName)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            var logger = string.IsNullOrEmpty(loggerName) ? hierarchy.Root : (Logger)hierarchy.GetLogger(loggerName);
            hierarchy.Configured = true;
            return logger;
        }

        private static void AddAppender(string loggerName, IAppender appender)
        {
            var logger = GetLogger(loggerName);
            if (logger.Level == null && logger == ((Hierarchy)LogManager.GetRepository()).Root)
            {
                logger.Level = Level.All;
            }
            logger.AddAppender(appender);
        }

        /// <summary>
        /// 从所有 logger 上移除满足条件的界面输出
        /// </summary>
        private static void RemoveAppenders(Func<IAppender, bool> match)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            foreach (var logger in hierarchy.GetCurrentLoggers().OfType<Logger>().Concat(new[] { hierarchy.Root }))
            {
                foreach (var appender in logger.Appenders.Cast<IAppender>().Where(match).ToList())
                {
                    logger.RemoveAppender(appender);
                }
            }
        }

        /// <summary>
        /// 把 loggerName 的日志逐条加到 grid 中(grid.ItemsSource 为日志集合), 已有的输出先移除
        /// </summary>
        public static void CreatLogger(string loggerName, SmartGrid grid)
        {
            RemoveAppenders(t => t is GridAppender g && g.Grid == grid);
            var appender = new GridAppender(grid) { Name = "SmartGrid" + grid.Name };
            appender.ActivateOptions();
            AddAppender(loggerName, appender);
        }

        /// <summary>
        /// 一条日志(表格中的一行)
        /// </summary>
        public class LogItem
        {
            [AutoViewProperty("时间", StringFormat = "HH:mm:ss.fff")]
            public DateTime Time { get; set; }

            [AutoViewProperty("级别")]
            public string Level { get; set; }

            [AutoViewProperty("来源")]
            public string Logger { get; set; }

            [AutoViewProperty("内容")]
            public string Message { get; set; }
        }

        private class GridAppender : AppenderSkeleton
        {
            public SmartGrid Grid { get; }
            private readonly ObservableCollection<LogItem> items = new ObservableCollection<LogItem>();

            public GridAppender(SmartGrid grid)
            {
                Grid = grid;
                grid.ItemsSource = items;
            }

            protected override void Append(LoggingEvent loggingEvent)
            {
                var item = new LogItem
                {
                    Time = loggingEvent.TimeStamp,
                    Level = loggingEvent.Level?.DisplayName,
                    Logger = loggingEvent.LoggerName,
                    Message = loggingEvent.RenderedMessage + (loggingEvent.ExceptionObject == null ? "" : Environment.NewLine + loggingEvent.ExceptionObject),
                };
                if (Grid.Dispatcher.HasShutdownStarted) return;
                Grid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    items.Add(item);
                    while (items.Count > MaxLogCount)
                    {
                        items.RemoveAt(0);
                    }
                }), DispatcherPriority.Background);
            }
        }
    }
}
