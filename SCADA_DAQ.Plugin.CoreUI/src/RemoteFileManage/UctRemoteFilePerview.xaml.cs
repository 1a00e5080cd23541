/*
 * A WPF user control that serves as child-window content through IChildWindowContent; closing it
 * only raises the Closed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SCADA.CommonCtrl.WpfControl;
namespace SCADA_DAQ.Plugin.CoreUI.RemoteFileManage
{
    /// <summary>
    /// UctRemoteFilePerview.xaml 的交互逻辑
    /// </summary>
    public partial class UctRemoteFilePerview : UserControl,IChildWindowContent
    {
        public event EventHandler Closed;
        public UctRemoteFilePerview()
        {
            InitializeComponent();
            
        }


        public System.Action OnClose { get; set; }
        public System.Action OkClose { get; set; }
        public System.Action OkClick { get; set; }
        public System.Action CancleClick { get; set; }

        /// <summary>
        /// Always returns true, so a host's close request is never refused; any Closed subscribers
        /// are notified first, and nothing is raised when there are none.
        /// </summary>
        public bool Close()
        {
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
