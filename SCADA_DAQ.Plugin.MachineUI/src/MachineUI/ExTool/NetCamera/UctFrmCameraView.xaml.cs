/*
 * Camera preview pane opened from the menu. The constructor hides the toolbar and hosts a
 * CHCNetCamera control inside WinFrmParent. The first Loaded event starts the preview with
 * CameraConfig after a one-second delay, and closing stops the camera before the base close runs.
 * CameraConfig must be set, normally through the parameterised constructor, before that delayed
 * start fires.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.NetCamera;
using SCADA.NetCamera.HCNetSDKCom;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.NetCamera
{
    [UctMenu("摄像头预览", Icon = "Cctv")]
    public partial class UctFrmCameraView : BaseUctFrm
    {
        public NetCameraConfig CameraConfig { get; set; }

        private CHCNetCamera Camera { get; set; }

        private bool isFirstLoad { get; set; } = true;

        public UctFrmCameraView()
        {
            InitializeComponent();
            ToolBar.Visibility = Visibility.Collapsed;

            Camera = new CHCNetCamera();
            WinFrmParent.Child = Camera;
            Loaded += UctFrmCameraView_Loaded;
        }

        public UctFrmCameraView(NetCameraConfig cameraConfig) : this()
        {
            CameraConfig = cameraConfig;
        }

        private void UctFrmCameraView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsInDesignMode && isFirstLoad)
            {
                // The wait runs on a pool thread so the UI is not blocked, and Start is marshalled
                // back to the UI thread, which owns the hosted control.
                Task.Run(() =>
                {
                    Thread.Sleep(1000);   //加载的时候有摄像头的控件布局跳了几次，等布局稳定了，再开始预览
                    Dispatcher.Invoke(() =>
                    {
                        Camera.Start(CameraConfig);
                    });

                });

                // Cleared synchronously, before the delayed start fires, so a later Loaded event
                // does not start a second preview.
                isFirstLoad = false;
            }
        }

        protected override void CloseThis()
        {
            Camera.Stop();
            base.CloseThis();
        }

        public override void Setup()
        {
        }
    }
}
