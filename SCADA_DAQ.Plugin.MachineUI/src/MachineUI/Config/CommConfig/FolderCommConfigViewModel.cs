/*
 * Edits the settings of a folder-based communication channel: a directory, a file name, a sharing
 * flag, and credentials that are shown only when sharing is on. Each setter raises a change
 * notification only when the new value differs from the stored one. The IsShared setter also
 * raises SharedVisual, so the user name and password fields, whose attributes bind their
 * visibility to it, appear or collapse. ToString and UpdatePropertyByStr round-trip the directory,
 * the file name and the base Timeout as comma-separated text. The explicit conversion copies all
 * six values into a FolderCommConfig.
 */
using SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask;
using SCADA.CommonLib;
using System;
using System.Linq.Expressions;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.Config.CommConfig
{
    public class FolderCommConfigViewModel : BaseCommViewModel
    {
        #region DetectDirectory

        private string _Directory;

        [AutoViewProperty("目录位置", StringType = StringType.None)]
        public string Directory
        {
            get => _Directory;
            set
            {
                if (value != _Directory)
                {
                    _Directory = value;
                    OnPropertyChanged(nameof(Directory));
                }
            }
        }

        #endregion DetectDirectory

        #region FileName

        private string _FileName;

        [AutoViewProperty("文件名称", StringType = StringType.None)]
        public string FileName
        {
            get => _FileName;
            set
            {
                if (value != _FileName)
                {
                    _FileName = value;
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        #endregion FileName

        #region IsShared

        private bool _IsShared;

        [AutoViewProperty("是否共享")]
        public bool IsShared
        {
            get => _IsShared;
            set
            {
                if (value != _IsShared)
                {
                    _IsShared = value;
                    OnPropertyChanged(nameof(IsShared));
                    // SharedVisual has no setter and no backing field, so this extra notification
                    // is what makes bound views read it again after IsShared flips.
                    OnPropertyChanged(nameof(SharedVisual));
                }
            }
        }

        #endregion IsShared

        #region UserName

        private string _UserName;

        [AutoViewProperty("用户名", VisibilityBinding = nameof(SharedVisual))]
        public string UserName
        {
            get => _UserName;
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        #endregion UserName

        #region Password

        private string _Password;

        [AutoViewProperty("密码", VisibilityBinding = nameof(SharedVisual))]
        public string Password
        {
            get => _Password;
            set
            {
                if (value != _Password)
                {
                    _Password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        #endregion Password

        /// <summary>
        /// Derived only from IsShared: Collapsed while it is false, Visible while it is true.
        /// </summary>
        public System.Windows.Visibility SharedVisual
        {
            get
            {
                if (!IsShared) return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
        }

        #region SaveSet

        public override string ToString()
        {
            // Only the directory, the file name and Timeout go into this string, so IsShared,
            // UserName and Password are not restored by UpdatePropertyByStr.
            return $"{this.Directory},{this.FileName},{this.Timeout}";
        }

        public override void UpdatePropertyByStr(string str)
        {
            // Null or empty input returns from the whole method here and leaves every property
            // unchanged. Otherwise Directory first takes the whole string, so input with no commas
            // still ends up as the directory.
            try
            {
                if (string.IsNullOrEmpty(str)) return;
                this.Directory = str;
            }
            catch (Exception) { }

            try
            {
                // Example: "data,log.csv,5000" gives Directory "data", FileName "log.csv" and
                // Timeout 5000. The assignments run in order, and the catch keeps the ones made
                // before a failure. With input "data" alone, Directory is set, array[1] then
                // throws, and FileName and Timeout keep their old values.
                var array = str.Split(',');
                this.Directory = array[0];
                this.FileName = array[1];
                this.Timeout = int.Parse(array[2]);

            }
            catch (Exception) { }
        }

        public static explicit operator SCADA.CommConfig.FolderCommConfig(FolderCommConfigViewModel viewModel)
        {
            // Unlike the string form, this conversion also carries the sharing flag and the
            // credentials.
            return new SCADA.CommConfig.FolderCommConfig
            {
                Directory = viewModel.Directory,
                IsShared = viewModel.IsShared,
                Timeout = viewModel.Timeout,
                UserName = viewModel.UserName,
                Password = viewModel.Password,
                FileName = viewModel.FileName
            };
        }

        #endregion SaveSet
    }
}
