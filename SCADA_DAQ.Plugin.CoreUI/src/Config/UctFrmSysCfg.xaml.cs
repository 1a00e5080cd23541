/*
 * Edits application-wide settings on a copy of the running SystemConfig and lists the App_Classes
 * rows with ClassType_Int=2. The constructor clones the config and fills its DefaultUserSource,
 * and Init puts a fixed subset of its properties into an AutoView. The preview button builds a
 * PerWindow from the copy. The OK button writes the edited values back to the live config, copies
 * chosen image files over fixed paths, and then offers to call runtime.Restart.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;

namespace SCADA_DAQ.Plugin.CoreUI.Config
{
    [UctMenuAttribute("系统设置", Icon = "Material.ApplicationCogOutline")]
    public partial class UctFrmSysCfg : BaseUctFrm
    {
        IApp runtime;
        SystemConfig systemConfig;
        public UctFrmSysCfg()
        {
            InitializeComponent();
            dg_classinfo.SourceTable = Env.App_Classes;
            runtime = Application.Current as IApp;
            // Working on a clone keeps the live config unchanged until OK is pressed; leaving the
            // page without OK discards the edits.
            systemConfig = runtime.SystemConfig.Clone();
            // Builds the choices for DefaultUser: an empty first entry followed by every user name
            // except admin.
            DataTable ds = Env.Sys_User_UserInfo.GetData("UserName_Str<>'admin'");

            List<string> users = new List<string>() { "" };
            foreach (DataRow dr in ds.Rows) {
                users.Add($"{dr["UserName_Str"]}");
            }
            systemConfig.DefaultUserSource = users;

            Init();
        }

        protected override Task Query()
        {
            dg_classinfo.DataSource = Env.App_Classes.GetData("ClassType_Int=2");
            return Task.CompletedTask;
        }

        void Init()
        {
            // Only the listed properties appear in the form, in this order, with titles limited to
            // 120 wide.
            gp_syscfg.Content = new AutoView(systemConfig,new List<string>{
                    "ProductTitle",
                    "AuthorInfo",
                    "BackgroundImage",
                    "Icon",
                    "ForceUser",
                    "DefaultUser",
                    "AllowClose",
                    "ExitPassword",
                    "WebServer",
                    "WebServerPort",
                    "ShowShortCutBtn",
                })
            { MaxTitleWidth = 120 };
        }

        private void btn_pre_Click(object sender, RoutedEventArgs e)
        {
            // The preview reads the unsaved copy, so edits can be seen before they are applied.
            var win = new PerWindow() { Title = systemConfig.ProductTitle };
            win.MainWindowViewModel.CopyRightInfo = systemConfig.AuthorInfo;
            win.MainWindowViewModel.TitleBackground = new TitleBackground(systemConfig.BackgroundImage);
            win.ShowDialog();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Nine values are copied field by field. BackgroundImage and Icon are not assigned
            // here but are handled by the file copies below.
            runtime.SystemConfig.AuthorInfo = systemConfig.AuthorInfo;
            runtime.SystemConfig.ProductTitle = systemConfig.ProductTitle;
            runtime.SystemConfig.ForceUser = systemConfig.ForceUser;
            runtime.SystemConfig.DefaultUser = systemConfig.DefaultUser;
            runtime.SystemConfig.WebServer = systemConfig.WebServer;
            runtime.SystemConfig.WebServerPort = systemConfig.WebServerPort;
            runtime.SystemConfig.AllowClose = systemConfig.AllowClose;
            runtime.SystemConfig.ShowShortCutBtn = systemConfig.ShowShortCutBtn;
            runtime.SystemConfig.ExitPassword = systemConfig.ExitPassword;

            // A new image is applied by overwriting the fixed path, and only when the chosen path
            // differs from it and the file exists. Otherwise nothing is copied.
            if (systemConfig.BackgroundImage != "Content\\Img\\SCADA2.png" && File.Exists(systemConfig.BackgroundImage))
            {
                FileHelper.EnsureDirectoryExist("Content\\Img\\SCADA2.png");
                File.Copy(systemConfig.BackgroundImage, "Content\\Img\\SCADA2.png", true);
            }

            if (systemConfig.Icon != "Content\\Img\\favicon.ico" && File.Exists(systemConfig.Icon))
            {
                FileHelper.EnsureDirectoryExist("Content\\Img\\favicon.ico");
                File.Copy(systemConfig.Icon, "Content\\Img\\favicon.ico", true);
            }

            // Confirming restarts at once through runtime.Restart. Cancelling leaves the new
            // values in the live config until the next start.
            ShowChildWindow("修改后请重启软件使配置生效,立刻重启点击\"确定\",稍后重启点击\"取消\"", "提示", () =>
            {
                runtime.Restart();
                return true;
            });
        }
    }

    /// <summary>
    /// Preview window whose empty CheckDataBaseStatus override means the preview performs no
    /// database check.
    /// </summary>
    class PerWindow : BaseMainWindow
    {
        public override void CheckDataBaseStatus()
        {
        }
    }
}
