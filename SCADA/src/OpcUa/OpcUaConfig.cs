/*
 * Carries the connection settings for an OPC UA client: server address and URL, port, timeout,
 * logging, login mode with its user or certificate credentials, and security policy. Only host,
 * server name, timeout and log path get explicit defaults; the rest start at their type defaults.
 * ToString builds a comma-separated label whose content depends on LoginMode.
 */
using System.Linq;
using System.Text;

namespace SCADA.OpcUa
{
    public class OpcUaConfig
    {
        /// <summary>
        /// 远端UA服务器IP
        /// </summary>
        public string ServerHost { get; set; } = "127.0.0.1";
        /// <summary>
        /// ua服务器名称
        /// </summary>
        public string UAServerName { get; set; } = string.Empty;
        /// <summary>
        /// 传输超时时间
        /// </summary>
        public int Timeout { get; set; } = 1000;
        /// <summary>
        /// 日志输出路径
        /// </summary>
        public string LogPath { get; set; } = @"D:\";

        /// <summary>
        /// 登录用户：Ananymous,UserPassword,CertificatePath,IssuedTokenIdentity
        /// </summary>
        public LoginMode LoginMode { get; set; }
        /// <summary>
        /// 用户名：LoginMode != LoginMode.Ananymous?用户名：null
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 登录密码：LoginMode != LoginMode.Ananymous?登录密码：null
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 证书路径：LoginMode != LoginMode.Ananymous ?证书路径: null；
        /// UA服务器的IP地址 必须在证书所包含的IP地址列表中
        /// </summary>
        public string CertPath { get; set; }
        /// <summary>
        /// 证书密码：LoginMode != LoginMode.Ananymous ?证书密码:null
        /// </summary>
        public string CertKey { get; set; }
        /// <summary>
        /// 使用安全连接
        /// </summary>
        public bool UseSecurity { get; set; }
        /// <summary>
        /// 安全认证策略
        /// </summary>
        public Policy SecurityPolicy { get; set; }
        /// <summary>
        /// 端口：10000,60000
        /// </summary>
        public string Port { get; set; }
        /// <summary>
        /// opc ua服务器地址
        /// </summary>
        public string UAUrl { get; set; }
        /// <summary>
        /// 输出调试日志
        /// </summary>
        public bool OutputLog { get; set; }
        /// <summary>
        /// Within each checked mode the four emptiness tests exclude one another, so UAUrl is
        /// appended exactly once for that mode, followed by whichever credentials are non-empty. A
        /// null UAUrl appends nothing, because StringBuilder.Append ignores a null string.
        /// </summary>
        public override string ToString()
        {
         
            StringBuilder sb = new StringBuilder();
            // Anonymous login shows only the URL, with no credentials.
            if (LoginMode == LoginMode.Ananymous) 
            {
                sb.Append(UAUrl);
            }
            // Certificate login: with CertPath "a.pfx" and CertKey "k" the label becomes
            // "url,a.pfx,k,". If only one of them is set, the URL is followed by that one. If
            // neither is set, only the URL appears.
            if (LoginMode == LoginMode.Certificate)
            {
                if (string.IsNullOrEmpty(CertPath) && !string.IsNullOrEmpty(CertKey))
                {
                    sb.Append(UAUrl);
                    sb.Append(",");
                    sb.Append(CertKey);
                }
                if (string.IsNullOrEmpty(CertKey) && !string.IsNullOrEmpty(CertPath))
                {
                    sb.Append(UAUrl);
                    sb.Append(",");
                    sb.Append(CertPath);
                }
                if (!string.IsNullOrEmpty(CertKey) && !string.IsNullOrEmpty(CertPath))
                {
                    sb.Append(UAUrl);
                    sb.Append(",");
                    sb.Append(CertPath);
                    sb.Append(",");
                    sb.Append(CertKey);
                }
                if (string.IsNullOrEmpty(CertPath) && string.IsNullOrEmpty(CertKey))
                {
                    sb.Append(UAUrl);
                }
            }
            // User login follows the same pattern: UserName "u" and Password "p" give "url,u,p,".
            // An empty UserName with Password "p" gives "url,p,".
            if(LoginMode == LoginMode.User)
            {
                if (string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                {
                    sb.Append(UAUrl);
                    sb.Append(",");
                    sb.Append(Password);
                }
                if (string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(UserName))
                {
                    sb.Append(UAUrl);
                    sb.Append(",");
                    sb.Append(UserName);
                }
                if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                {
                    sb.Append(UAUrl);
                    sb.Append(",");
                    sb.Append(UserName);
                    sb.Append(",");
                    sb.Append(Password);
                }
                if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password))
                {
                    sb.Append(UAUrl);
                }
            }
            // A trailing comma is always added. If LoginMode matches none of the three checks, the
            // result is just ",".
            sb.Append(",");
            return sb.ToString();
        }
    }
}
