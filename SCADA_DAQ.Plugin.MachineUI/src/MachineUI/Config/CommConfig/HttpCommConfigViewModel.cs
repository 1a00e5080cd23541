/*
 * Edits an HTTP communication channel: a server address, a request method chosen from a fixed
 * list, and the Timeout inherited from the base view model. ToString and UpdatePropertyByStr
 * round-trip these three values as comma-separated text. The explicit conversion builds the
 * HttpCommConfig that is stored.
 */
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using SCADA.CommonLib;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.Config.CommConfig
{
    public class HttpCommConfigViewModel : BaseCommViewModel
    {
        #region ServerUrl

        private string _ServerUrl;

        [AutoViewProperty("服务器")]
        public string ServerUrl
        {
            get => _ServerUrl;
            set
            {
                if (value != _ServerUrl)
                {
                    _ServerUrl = value;
                    OnPropertyChanged(nameof(ServerUrl));
                }
            }
        }

        #endregion

        #region Method

        private string _Method;

        [AutoViewProperty("方法", StringType = StringType.None, OptionItemsSource = nameof(MethodSrc))]
        public string Method
        {
            get => _Method;
            set
            {
                if (value != _Method)
                {
                    _Method = value;
                    OnPropertyChanged(nameof(Method));
                }
            }
        }

        /// <summary>
        /// A new list is built on every read. The Method attribute names this property as its
        /// option source, so the choices are POST, GET, PUT and DELETE.
        /// </summary>
        public List<string> MethodSrc => new List<string>() { "POST", "GET", "PUT", "DELETE" };

        #endregion Method

        #region SaveSet

        public override string ToString()
        {
            return $"{this.ServerUrl},{this.Method},{this.Timeout}";
        }

        public override void UpdatePropertyByStr(string str)
        {
            try
            {
                // Null or empty input changes nothing. Example: "srv,GET,3000" sets ServerUrl to
                // "srv", Method to "GET" and Timeout to 3000. If the third part is missing or not
                // a number, the exception is swallowed: Timeout keeps its value, while the fields
                // assigned before the failure keep their new values.
                if (string.IsNullOrEmpty(str)) return;
                var array = str.Split(',');
                this.ServerUrl = array[0];
                this.Method = array[1];
                this.Timeout = int.Parse(array[2]);
            }
            catch (Exception) { }
        }

        public static explicit operator SCADA.CommConfig.HttpCommConfig(HttpCommConfigViewModel viewModel)
        {
            // Only the address, the method and Timeout are carried into the stored configuration.
            var ssdd = new SCADA.CommConfig.HttpCommConfig
            {
                ServerUrl = viewModel.ServerUrl,
                Method = viewModel.Method,
            };
            ssdd.Timeout = viewModel.Timeout;
            return ssdd;
        }

        #endregion SaveSet
    }
}
