using QRCoder;
using System.Drawing;

namespace SCADA.CommonCtrl.WpfHelper
{
    public static class QRHelper
    {
        /// <summary>
        /// 文本生成二维码图片
        /// </summary>
        public static Bitmap GetQRImage(this string content, int pixelsPerModule = 10)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(content ?? "", QRCodeGenerator.ECCLevel.Q))
            using (var code = new QRCode(data))
            {
                return code.GetGraphic(pixelsPerModule);
            }
        }
    }
}
