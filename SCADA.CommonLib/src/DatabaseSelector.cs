/*
 * Lets a user pick one DataBaseConfig by its ResourceName. DataBaseConfigResource supplies the
 * configs, which are copied into DataBaseConfigOptions and kept mirrored through CollectionChanged
 * events. CurrentDataBaseConfig looks the chosen name up in those options to set DataBaseConfig.
 * Only the name is serialized, since every other property is XmlIgnore, so the resource must be in
 * place before the name is assigned. The commands are supplied from outside and only exposed to
 * the generated view.
 */
using SCADA.CommonLib;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;

namespace SCADA.CommonLib
{
    public class DatabaseSelector : ObservableObject
    {
        /// <summary>
        /// 数据库配置选择
        /// </summary>
        public DatabaseSelector()
        {

        }

        private string _CurrentDataBaseConfig;
        /// <summary>
        /// 当前数据
        /// </summary>
        [AutoViewProperty("配置", Icon = "设置", StringType = StringType.IsLimited, LanguageSourceKey = "SysCfg_Setup", OptionItemsSource = nameof(DataBaseConfigOptions), DisplayMemberPath = nameof(DataBaseConfig.ResourceName), SelectedValuePath = nameof(DataBaseConfig.ResourceName), CommandBindingPath = nameof(DataBaseEditCommand))]
        public string CurrentDataBaseConfig
        {
            get
            {
                return _CurrentDataBaseConfig;
            }
            set
            {
                // Null is ignored, so the name cannot be cleared; a name with no matching option,
                // or with options still null, sets DataBaseConfig to null.
                if (_CurrentDataBaseConfig != value && value != null)
                {
                    _CurrentDataBaseConfig = value;
                    OnPropertyChanged(nameof(CurrentDataBaseConfig));
                    // Setting the resource later does not redo this lookup; the name has to be
                    // assigned again with a different value to resolve it.
                    DataBaseConfig = DataBaseConfigOptions?.FirstOrDefault(t => t.ResourceName == _CurrentDataBaseConfig);
                }
            }
        }
        private ObservableCollection<DataBaseConfig> _DataBaseConfigResource;
        /// <summary>
        /// 数据库配置
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<DataBaseConfig> DataBaseConfigResource
        {
            get
            {
                return _DataBaseConfigResource;
            }
            set
            {
                if (value != _DataBaseConfigResource)
                {
                    _DataBaseConfigResource = value;
                    OnPropertyChanged(nameof(DataBaseConfigResource));
                    // Setting null leaves the existing options untouched.
                    if (_DataBaseConfigResource != null)
                    {
                        _DataBaseConfigResource.CollectionChanged += _DataBaseConfigResource_CollectionChanged;
                        // The options are a separate collection seeded with the resource's items
                        // and kept in step only by the handler below.
                        DataBaseConfigOptions = new ObservableCollection<DataBaseConfig>(value);
                        OnPropertyChanged(nameof(DataBaseConfigOptions));
                    }
                }
            }
        }

        private void _DataBaseConfigResource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    // Added configs are appended at the end of the options whatever their index in
                    // the resource, so the two lists' order can differ after an insert.
                    DataBaseConfigOptions.Add((DataBaseConfig)item);
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    // Removed configs leave the options, but the selected DataBaseConfig is kept
                    // even if it was the one removed.
                    DataBaseConfigOptions.Remove((DataBaseConfig)item);
                }
            }
        }
        /// <summary>
        /// 配置选项
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<DataBaseConfig> DataBaseConfigOptions { get; set; }

        /// <summary>
        /// 参数打印展示
        /// </summary>
        [AutoViewProperty("参数", Icon = "DataBase", LanguageSourceKey = "SysCfg_Parameter", IsReadOnly = true, CommandBindingPath = nameof(DataBaseConfigCommand))]
        [XmlIgnore]
        public string DisplayDatabaseConfig
        {
            get
            {
                // Goes through DataBaseConfig.ToString, so the password is masked; with no
                // selection, the interpolation yields an empty string.
                return $"{DataBaseConfig}";
            }
        }

        private DataBaseConfig _DataBaseConfig;
        /// <summary>
        /// 数据库配置
        /// </summary>
        [XmlIgnore]
        public DataBaseConfig DataBaseConfig
        {
            get { return _DataBaseConfig; }
            set
            {
                if (value != _DataBaseConfig)
                {
                    _DataBaseConfig = value;
                    OnPropertyChanged(nameof(DataBaseConfig));
                    // DisplayDatabaseConfig is computed, so it is announced here; edits to fields
                    // of the selected config do not raise it.
                    OnPropertyChanged(nameof(DisplayDatabaseConfig));
                }
            }
        }


        private ICommand _DataBaseEditCommand;
        /// <summary>
        /// 数据库参数编辑命令
        /// </summary>
        [XmlIgnore]
        public ICommand DataBaseEditCommand
        {
            get { return _DataBaseEditCommand; }
            set
            {
                if (value != _DataBaseEditCommand)
                {
                    _DataBaseEditCommand = value;
                    OnPropertyChanged(nameof(DataBaseEditCommand));
                }
            }
        }
        private ICommand _DataBaseConfigCommand;
        /// <summary>
        /// 数据库参数配置命令
        /// </summary>
        [XmlIgnore]
        public ICommand DataBaseConfigCommand
        {
            get { return _DataBaseConfigCommand; }
            set
            {
                if (value != _DataBaseConfigCommand)
                {
                    _DataBaseConfigCommand = value;
                    OnPropertyChanged(nameof(DataBaseConfigCommand));
                }
            }
        }
    }
}
