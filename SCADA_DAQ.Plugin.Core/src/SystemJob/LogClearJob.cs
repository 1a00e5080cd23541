/*
 * Removes old .txt log files from the log folder on a schedule. The work happens in the
 * ExcuteHandler delegate, which finds the folder of the first file from Logger.GetLogFiles,
 * deletes each .txt file there created more than 30 days before today, and reports the result in a
 * JobExcuteFinishEventArgs. Execute only forwards to BaseJob.
 */
using log4net;
using Quartz;
using SCADA.CommonLib.LoggerHelper;
using SCADA.CommonLib.Scheduler;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Core.SystemJob
{
    /// <summary>
    /// 系统日志清理任务
    /// </summary>
    [DisplayName("系统日志清理")]
    public class LogClearJob : BaseJob
    {
        public LogClearJob() : base()
        { }

        /// <summary>
        /// 默认每天中午12点执行一次
        /// </summary>
        public override string ExcutePolicy => "0 0 12 * * ?";

        public override string JobName => "LogClearJob";

        public override Task Execute(IJobExecutionContext context)
        {
            return base.Execute(context);
        }

        /// <summary>
        /// 任务执行处理函数
        /// </summary>
        protected override Func<IJobExecutionContext, ILog, JobExcuteFinishEventArgs> ExcuteHandler
        {
            get
            {
                return (context, log) =>
                {
                    JobExcuteFinishEventArgs e = new JobExcuteFinishEventArgs();
                    // Only the first listed log file is used to find the folder, so log files kept
                    // in other folders are not scanned.
                    var logPath = Logger.GetLogFiles().FirstOrDefault();
                    string parentPath = "";
                    if (logPath != null)
                    {
                        parentPath = Path.GetDirectoryName(logPath);
                    }
                    // With no log files, parentPath stays empty and Directory.Exists returns
                    // false, so the handler returns an args object with its default values.
                    if (Directory.Exists(parentPath))
                    {
                        //取出文件夹里的所有txt文件
                        var files = Directory.GetFiles(parentPath, "*.txt");
                        foreach (var item in files)
                        {
                            try
                            {
                                var creatTime = File.GetCreationTime(item);
                                // Compares calendar dates, not times: a file created 1 March is
                                // deleted on 1 April (31 days) but kept on 31 March (30 days).
                                if ((DateTime.Now.Date - creatTime.Date).TotalDays > 30)
                                {
                                    File.Delete(item);
                                }
                                // IsSuccess is set once per file, so its final value reflects the
                                // last file handled, while ExcuteMsg holds only the latest
                                // failure.
                                e.IsSuccess = true;
                            }
                            catch (Exception ex)
                            {
                                e.IsSuccess = false;
                                e.ExcuteMsg = $"日志删除失败:{item} {ex.ToString()}";
                            }
                        }
                    }
                    return e;
                };
            }
        }
    }
}
