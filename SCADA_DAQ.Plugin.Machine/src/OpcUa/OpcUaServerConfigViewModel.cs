/*
 * Editable OPC UA server settings (name, port, debug-log switch) that notify on change, plus a
 * converter to the plain OpcUAServerConfig. OpcUaServer.Start calls ToOpcUAServerConfig each time
 * it builds a server, so edits reach a running server only at its next start.
 */
using SCADA.CommonLib;
using System;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    public class OpcUAServerConfigViewModel : ObservableObject
    {
        private string _ServerName = "OpcUAServer";
        public string ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                if (value != _ServerName)
                {
                    _ServerName = value;
                    OnPropertyChanged("ServerName");
                }
            }
        }
        /// <summary>
        /// The 4840 and "OpcUAServer" defaults here are the same as in OpcUAServerConfig.
        /// </summary>
        private int _Port = 4840;
        [AutoViewProperty("端口")]
        [Range(1, 65535)]

        public int Port
        {
            get
            {
                return _Port;
            }
            // The setter stores any int; the 1 to 65535 limit lives only in the Range attribute.
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
        private bool _OutPutDebugLog;
        [AutoViewProperty("输出调试日志")]
        public bool OutPutDebugLog
        {
            get
            {
                return _OutPutDebugLog;
            }
            set
            {
                if (value != _OutPutDebugLog)
                {
                    _OutPutDebugLog = value;
                    OnPropertyChanged("OutPutDebugLog");
                }
            }
        }
        /// <summary>
        /// Copies the backing fields into a new object; ints, bools and immutable strings mean
        /// later edits never change a config already returned.
        /// </summary>
        public OpcUAServerConfig ToOpcUAServerConfig()
        {
            return new OpcUAServerConfig
            {
                OutPutDebugLog = _OutPutDebugLog,
                Port = _Port,
                ServerName = _ServerName
            };
        }
    }
}
