/*
 * Opens a Remote Desktop session by writing a temporary .rdp file and starting mstsc.exe on it.
 * GenerateRdpContent builds the file text from fixed display, performance and redirection settings
 * plus the target address. When a user name is given, it also embeds the password, encrypted
 * through EncryptWithProtectedData, so the client asks for no credentials. StartMstsc writes that
 * text to the temp folder, starts the client, waits, and then deletes the file.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;

namespace SCADA.CommonLib.Helper
{
    public static class MstscHelper
    {
        /// <summary>
        /// 使用当前用户上下文加密密码（适用于自动登录）
        /// </summary>
        public static string EncryptWithProtectedData(string password)
        {
            byte[] passwordBytes = new byte[0];
            // A null, empty or all-whitespace password becomes an empty byte array. That array is
            // still encrypted, so the caller always gets a blob back.
            if (!string.IsNullOrEmpty(password?.Trim()))
            {
                // mstsc的DPAPI加密内容是UTF-16LE字节序列（Unicode字符串字节）
                passwordBytes = Encoding.Unicode.GetBytes(password);
            }

            byte[] encrypted = ProtectedData.Protect(
                passwordBytes, // 原始明文密码
                null,                // 不使用额外熵
                DataProtectionScope.CurrentUser // 使用当前用户上下文
            );
            // BitConverter.ToString yields text such as "0A-FF". Removing the dashes gives the
            // unbroken form "0AFF" that is written into the rdp file.
            return BitConverter.ToString(encrypted).Replace("-", "");
        }
        public static void StartMstsc(string ip, int port,
            string user, string password)
        {
            // The file name depends only on ip and port, so repeated launches to the same target
            // reuse and overwrite the same path.
            string rdpPath = Path.Combine(Path.GetTempPath(), $"{ip}_{port}.rdp");
            // 生成文件时可指定password参数，并且务必以ASCII写出
            string content = GenerateRdpContent(ip, port, user, password);
            // Trim removes the line break that AppendLine leaves after the last setting.
            File.WriteAllText(rdpPath, content.Trim(), Encoding.ASCII);

            // 启动mstsc并等待其读取文件
            var psi = new ProcessStartInfo {
                FileName = "mstsc.exe",
                Arguments = "\"" + rdpPath + "\"",
                UseShellExecute = false
            };
            // Process.Start returns as soon as the client is launched, without waiting for it to
            // exit. The sleep below then blocks the calling thread for two seconds before the file
            // is deleted.
            Process.Start(psi);

            // 等待2秒，确保mstsc已加载文件
            Thread.Sleep(2000);

            // 清理临时文件
            try { File.Delete(rdpPath); }
            catch { }
        }

        /// <summary>
        /// Each line has the form key:type:value, where i marks an integer, s a string and b binary
        /// data. The settings are always written in this fixed order, one per line.
        /// </summary>
        public static string GenerateRdpContent(string ip, int port, string username = null, string password = null)
        {
            StringBuilder sb = new StringBuilder();

            // 基本连接设置
            sb.AppendLine("screen mode id:i:2");  // 全屏模式
            sb.AppendLine("use multimon:i:0");    // 关闭多显示器
            // Sets the remote desktop size to 1280 by 720, with 32-bit colour on the next line.
            sb.AppendLine("desktopwidth:i:1280");
            sb.AppendLine("desktopheight:i:720");
            sb.AppendLine("session bpp:i:32");
            sb.AppendLine("winposstr:s:0,1,0,0,800,600");
            sb.AppendLine("compression:i:1");
            sb.AppendLine("keyboardhook:i:2");
            sb.AppendLine("audiocapturemode:i:0");
            sb.AppendLine("videoplaybackmode:i:1");

            // 性能优化
            sb.AppendLine("connection type:i:7");
            sb.AppendLine("networkautodetect:i:1");
            sb.AppendLine("bandwidthautodetect:i:1");
            sb.AppendLine("displayconnectionbar:i:1");
            sb.AppendLine("enableworkspacereconnect:i:0");
            sb.AppendLine("disable wallpaper:i:0");
            sb.AppendLine("allow font smoothing:i:0");
            sb.AppendLine("allow desktop composition:i:0");
            sb.AppendLine("disable full window drag:i:1");
            sb.AppendLine("disable menu anims:i:1");
            sb.AppendLine("disable themes:i:0");
            sb.AppendLine("disable cursor setting:i:0");
            sb.AppendLine("bitmapcachepersistenable:i:1");

            // 服务器设置
            sb.AppendLine($"full address:s:{ip}:{port}");

            // 凭据设置（如果提供）
            if (string.IsNullOrEmpty(username))
            {
                // With no user name, the file holds neither a username nor a password line, and
                // the client asks for credentials.
                sb.AppendLine("prompt for credentials:i:1"); // 提示输入凭据
            }
            else
            {
                sb.AppendLine($"username:s:{username}");
                // A null password is encrypted as an empty string. Because the blob is protected
                // for the current Windows user, only that same user can decrypt it.
                sb.AppendLine($"password 51:b:{EncryptWithProtectedData(password ?? "")}");
                sb.AppendLine("prompt for credentials:i:0");  // 不提示
            }

            // 连接稳定性
            sb.AppendLine("autoreconnection enabled:i:1");
            sb.AppendLine("authentication level:i:0");
            sb.AppendLine("negotiate security layer:i:1");

            // 音频和设备重定向
            sb.AppendLine("audiomode:i:0");
            sb.AppendLine("redirectprinters:i:0");
            sb.AppendLine("redirectcomports:i:0");
            sb.AppendLine("redirectsmartcards:i:0");
            sb.AppendLine("redirectclipboard:i:1");
            sb.AppendLine("redirectposdevices:i:0");
            sb.AppendLine("redirectdirectx:i:1");

            // 光标优化
            sb.AppendLine("disable cursor blinking:i:0");
            sb.AppendLine("disable cursor shadow:i:0");
            sb.AppendLine("disable background themes:i:0");
            sb.AppendLine("disable background images:i:0");

            // AppendLine ends every line, including the last one, with Environment.NewLine.
            return sb.ToString();
        }
    }
}
