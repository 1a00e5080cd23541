/*
 * Holds the editable settings of an MQTT connection as a bindable view model, and each setter
 * raises a change notification only when the new value differs from the stored one. ToString packs
 * the settings into one comma-separated text, and UpdatePropertyByStr reads that text back with
 * regular expressions. The explicit conversion copies the values into a
 * SCADA.CommConfig.MqttCommConfig. Timeout and CanShare come from the base class and are carried
 * through all three paths.
 */
using MQTTnet.Formatter;
using System;

namespace SCADA_DAQ.Plugin.MachineUI.Config.CommConfig
{
    /// <summary>
    /// Mqtt通信配置
    /// </summary>
    public class MqttCommConfigViewModel : BaseCommViewModel
    {
        /// <summary>
        /// 远程IP
        /// </summary>
        private string _RemoteIPAddress;
        /// <summary>
        /// 用户名
        /// </summary>
        private string _UserName;
        /// <summary>
        /// 密码
        /// </summary>
        private string _Password;
        /// <summary>
        /// 客户端ID
        /// </summary>
        private string _ClientId = Guid.NewGuid().ToString();
        /// <summary>
        /// 通用协议版本
        /// </summary>
        private MqttProtocolVersion _Version = MqttProtocolVersion.V310;
        /// <summary>
        /// 端口
        /// </summary>
        private int _RemotePort = 1883;
        /// <summary>
        /// 主题
        /// </summary>
        private string _Topic;
        /// <summary>
        /// 远程IP
        /// </summary>
        public string RemoteIPAddress
        {
            get { return _RemoteIPAddress; }
            set
            {
                // Equal values are ignored, so bound views are not notified again and a two-way
                // binding that writes back the same value stops here.
                if (value != _RemoteIPAddress)
                {
                    _RemoteIPAddress = value;
                    OnPropertyChanged("RemoteIPAddress");
                }

            }
        }

        /// <summary>
        /// 端口
        /// </summary>
        public int RemotePort
        {
            get { return _RemotePort; }
            set
            {
                if (value != _RemotePort)
                {
                    _RemotePort = value;
                    OnPropertyChanged("RemotePort");
                }

            }
        }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                }

            }
        }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged("Password");
                }

            }
        }
        /// <summary>
        /// 客户端ID
        /// </summary>
        public string ClientId
        {
            get { return _ClientId; }
            set
            {
                if (value != _ClientId)
                {
                    _ClientId = value;
                    OnPropertyChanged("ClientId");
                }

            }
        }
        /// <summary>
        /// 通用协议版本
        /// </summary>
        public MqttProtocolVersion Version
        {
            get { return _Version; }
            set
            {
                if (value != _Version)
                {
                    _Version = value;
                    OnPropertyChanged("Version");
                }

            }
        }


        /// <summary>
        /// 主题
        /// </summary>
        public string Topic
        {
            get { return _Topic; }
            set
            {
                if (value != _Topic)
                {
                    _Topic = value;
                    OnPropertyChanged("Topic");
                }

            }
        }

        /// <summary>
        /// 转字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"SVR:{RemoteIPAddress}:{RemotePort}" +
                   $",U:{UserName},P:{Password},C:{ClientId},V:{Version}" +
                   $",T:{Timeout},Topic:{Topic}";
        }

        /// <summary>
        /// Null or empty text changes nothing. Any exception is swallowed, and because properties
        /// are assigned one at a time, values set before a failing parse keep their new contents.
        /// </summary>
        public override void UpdatePropertyByStr(string str)
        {
            //SVR:127.0.0.1:1883,U:1,P:123,C:guid,V:3,T:2000
            try
            {
                if (string.IsNullOrEmpty(str))
                {
                    return;
                }
                var remote = System.Text.RegularExpressions.Regex.Match(str, "(?<=R:)\\S+?(?=,)").Value;
                // The lazy match stops before the first colon, giving 127.0.0.1. The next line
                // takes the digits after that colon, giving 1883, and int.Parse throws if there
                // are none.
                RemoteIPAddress = System.Text.RegularExpressions.Regex.Match(remote, "\\S+?(?=:)").Value;
                RemotePort = int.Parse(System.Text.RegularExpressions.Regex.Match(remote, "(?<=:)\\d+").Value);
                // This pattern and the password pattern below take the text up to the next comma.
                UserName = System.Text.RegularExpressions.Regex.Match(str, "(?<=U:)[^,]*(?=,)").Value;
                Password = System.Text.RegularExpressions.Regex.Match(str, "(?<=P:)[^,]*(?=,)").Value;

                // The captured text is parsed as a MqttProtocolVersion name or as the enum's
                // underlying value.
                Version = (MqttProtocolVersion)Enum.Parse(typeof(MqttProtocolVersion), System.Text.RegularExpressions.Regex.Match(str, "(?<=V:)[^,]+(?=,)").Value, true);
                // The lazy digits need a comma after them. In ...,T:2000,Topic:... this gives
                // 2000, and the Topic: label does not match because it ends in c: rather than T:.
                Timeout = int.Parse(System.Text.RegularExpressions.Regex.Match(str, "(?<=T:)\\d+?(?=,)").Value);

                // Topic is read last. It takes the rest of the string, as the ToString text puts
                // it at its end.
                Topic = System.Text.RegularExpressions.Regex.Match(str, "(?<=Topic:).*").Value;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The enum Version is stored as its underlying integer. CanShare and Timeout are copied
        /// from the base-class values.
        /// </summary>
        public static explicit operator SCADA.CommConfig.MqttCommConfig(MqttCommConfigViewModel viewModel)
        {
            return new SCADA.CommConfig.MqttCommConfig()
            {
                RemoteIPAddress = viewModel.RemoteIPAddress,
                RemotePort = viewModel.RemotePort,
                ClientId = viewModel.ClientId,
                CanShare = viewModel.CanShare,
                UserName = viewModel.UserName,
                Password = viewModel.Password,
                Topic = viewModel.Topic,
                Timeout = viewModel.Timeout,
                Version = (int)viewModel.Version,
            };
        }
    }
}
