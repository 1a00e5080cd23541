/*
 * Shows the application's log in a list and lets the user detach that list into its own window.
 * Outside the designer, the constructor adds a "全屏" context-menu item, hands Lsb_Main to the
 * logger factory and starts a named background task that scrolls the list to its end.
 * ShowLogWindow moves Lsb_Main out of mainGrid into a new Window with headers and a larger font,
 * and LogWindow_Closed reverses each of those changes, so the two must stay symmetric. The other
 * handlers clear the list, open log files through log4net's file appenders and apply the filter
 * text.
 */
using SCADA.CommonCtrl.WpfControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// UctShowMsg.xaml 的交互逻辑
    /// </summary>
    public partial class UctShowMsg : BaseUserControl
    {
        public UctShowMsg()
        {
            InitializeComponent();
            if (!IsInDesignMode)
            {
                var item = new MenuItem() { Header = "全屏" };
                item.Click += MenuItem_Click;
                (Lsb_Main.ContextMenu ?? (Lsb_Main.ContextMenu = new ContextMenu())).Items.Add(item);
                SCADA.CommonCtrl.Loggerhelper.LoggerEx.CreatLogger("", Lsb_Main);
                this.CreateBackGroundTask(() =>
                {
                    // Skips the tick once the control is closed or its dispatcher is shutting
                    // down, so no work is queued onto a dispatcher that will not run it.
                    if (this.IsClosed || this.Dispatcher.HasShutdownStarted )
                    {
                        return;
                    }
                    // The task runs off the UI thread, so the scroll is marshalled to the
                    // dispatcher at ApplicationIdle priority, behind input and rendering.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Leaves the position alone while the pointer is over the list, so a user
                        // reading older entries is not pulled back to the bottom.
                        if (Lsb_Main.IsMouseOver == false)
                        {
                            Lsb_Main.ScrollToEnd();
                        }
                    }), DispatcherPriority.ApplicationIdle);
                }, 3000, 5000, true, "自动滚动日志");
            }

            // Gives the filter box the log level names as its SpareItems.
            TxtFilter.SpareItems = new List<string> { "Debug", "Info", "Warn", "Error", "Falat" };
        }
        /// <summary>
        /// Non-null exactly while Lsb_Main is hosted in the detached window; null means the list
        /// sits in mainGrid.
        /// </summary>
        private Window logWindow;
        private void ShowLogWindow()
        {
            if (logWindow == null)
            {
                this.Lsb_Main.ShowHeader = true;
                this.Lsb_Main.ShowFooter = true;
                Lsb_Main.HeadersVisibility =   DataGridHeadersVisibility.All;
                Lsb_Main.FontSize = 14;
                this.Visibility = Visibility.Collapsed;
                // In WPF an element can have only one logical parent, so the list must leave
                // mainGrid before it becomes the new window's Content.
                this.mainGrid.Children.Remove(this.Lsb_Main);
                logWindow = new Window() { Content = this.Lsb_Main, Title = "输出" };
                logWindow.Closed += LogWindow_Closed;
                logWindow.Show();
            }
            else
            {
                // A later request only shows the existing window again instead of building
                // another.
                logWindow.Show();
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowLogWindow();
        }

        private void LogWindow_Closed(object sender, EventArgs e)
        {
            // Clearing Content first detaches the list from the closed window; adding it back to
            // mainGrid while it is still parented would throw.
            logWindow.Content = null;
            logWindow = null;
            this.Lsb_Main.ShowHeader = false;
            this.Lsb_Main.ShowFooter = false;
            Lsb_Main.HeadersVisibility = DataGridHeadersVisibility.Row;
            Lsb_Main.FontSize = 12;
            this.Visibility = Visibility.Visible;
            this.mainGrid.Children.Add(this.Lsb_Main);
        }

        private void btn_maxsize_Click(object sender, RoutedEventArgs e)
        {
            ShowLogWindow();
        }

        /// <summary>
        /// Assumes ItemsSource implements IList; otherwise the as cast gives null and Clear then
        /// throws.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            (Lsb_Main.ItemsSource as System.Collections.IList).Clear();
        }
        protected override void CloseThis()
        {
            base.CloseThis();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // Expects a file appender on the root logger whose path ends in INFO.txt. The path is
            // quoted so spaces survive, and any failure to start notepad++ is swallowed.
            var path = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders.OfType<log4net.Appender.FileAppender>().FirstOrDefault(t => t.File.EndsWith("INFO.txt")).File;
            try { System.Diagnostics.Process.Start("notepad++", "\"" + path + "\""); } catch (Exception) { }
        }

        private void OpenPath_Click(object sender, RoutedEventArgs e)
        {
            var path = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders.OfType<log4net.Appender.FileAppender>().FirstOrDefault().File;
            if (string.IsNullOrEmpty(path) == false)
            {
                // Opens the folder of the first file appender on the root logger through the
                // shell.
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(path));
            }

        }

        private void SmartTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter box's text becomes Lsb_Main's FilterString on every change.
            Lsb_Main.FilterString = ((sender as SmartTextBox)as System.Windows.Controls.TextBox).Text;
        }

        /// <summary>
        /// Same clearing as Clear_Click, with the same requirement that ItemsSource implements
        /// IList.
        /// </summary>
        private void IconButton_Click(object sender, RoutedEventArgs e)
        {
            (Lsb_Main.ItemsSource as System.Collections.IList).Clear();
        }
    }
}
