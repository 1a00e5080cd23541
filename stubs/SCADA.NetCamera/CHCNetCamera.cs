// Plain stand-in for the camera wrapper over the Hikvision HCNetSDK (SCADA.NetCamera.HCNetSDKCom.CHCNetCamera): a
// Windows Forms control the preview screen hosts. The real one logs in with the vendor's native SDK and renders the
// live stream into the control's window; the SDK cannot be had, so Start only records the camera it would show and
// the control paints that text instead of video. Stop ends the (pretend) preview.
using System.Drawing;
using System.Windows.Forms;

namespace SCADA.NetCamera.HCNetSDKCom
{
    public class CHCNetCamera : Control
    {
        public CHCNetCamera()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
            DoubleBuffered = true;
        }

        private NetCameraConfig Config { get; set; }

        private bool IsPreviewing { get; set; }

        public void Start(NetCameraConfig config)
        {
            Config = config;
            IsPreviewing = config != null && !string.IsNullOrEmpty(config.IP);
            Invalidate();
        }

        public void Stop()
        {
            IsPreviewing = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string text = IsPreviewing
                ? $"{Config.IP}:{Config.Port} 通道{Config.Channel} (无摄像头SDK, 不显示视频)"
                : "未连接摄像头";
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
