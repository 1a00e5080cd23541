/*
 * Shows live log output: the constructor registers the editor as a log container so new entries
 * appear in it, and CloseThis removes it before the base close so logging stops writing to the
 * closed view.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using SCADA.CommonCtrl.Loggerhelper;
using SCADA.CommonCtrl.WpfControl;
using System.Windows;

namespace SCADA_DAQ.Plugin.CoreUI.Log
{
	[UctMenu("实时日志", Icon = "Material.MathLog")]
	public partial class UctFrmRealTimeLog : BaseUctFrm
	{
		public UctFrmRealTimeLog()
		{
			InitializeComponent();
			ToolBar.Visibility = Visibility.Collapsed;
			LoggerEx.PutToAvalonEdit(RealTimeLog);
			RealTimeLog.Document.Changed += Document_Changed;
		}

		private void Document_Changed(object sender, DocumentChangeEventArgs e)
		{
		}

		protected override void CloseThis()
		{
			LoggerEx.RemoveLogContainer(RealTimeLog);
			base.CloseThis();
		}

	}
}
