using ICSharpCode.AvalonEdit;
using log4net.Appender;
using log4net.Core;
using System;
using System.Windows.Threading;

namespace SCADA.CommonCtrl.Loggerhelper
{
    /// <summary>
    /// 日志输出到 AvalonEdit 的 TextEditor
    /// </summary>
    public static partial class LoggerEx
    {
        /// <summary>
        /// 把 loggerName 的日志("" 或 null 为全部日志)逐行追加到 editor
        /// </summary>
        public static void PutToAvalonEdit(TextEditor editor, string loggerName = null)
        {
            var appender = new TextEditorAppender(editor) { Name = "TextEditor" + editor.Name, Layout = lineLayout };
            appender.ActivateOptions();
            AddAppender(loggerName, appender);
        }

        /// <summary>
        /// 停止向 editor 输出日志
        /// </summary>
        public static void RemoveLogContainer(TextEditor editor)
        {
            RemoveAppenders(t => t is TextEditorAppender a && a.Editor == editor);
        }

        private class TextEditorAppender : AppenderSkeleton
        {
            public TextEditor Editor { get; }

            public TextEditorAppender(TextEditor editor)
            {
                Editor = editor;
            }

            protected override void Append(LoggingEvent loggingEvent)
            {
                string line = RenderLoggingEvent(loggingEvent);
                if (Editor.Dispatcher.HasShutdownStarted) return;
                Editor.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Editor.AppendText(line);
                    if (Editor.LineCount > MaxLogCount)
                    {
                        // 删掉最早的行, 只留 MaxLogCount 行
                        string text = Editor.Text;
                        int drop = Editor.LineCount - MaxLogCount, cut = 0;
                        while (drop-- > 0 && (cut = text.IndexOf('\n', cut) + 1) > 0) { }
                        if (cut > 0) Editor.Document.Remove(0, cut);
                    }
                    Editor.ScrollToEnd();
                }), DispatcherPriority.Background);
            }
        }
    }
}
