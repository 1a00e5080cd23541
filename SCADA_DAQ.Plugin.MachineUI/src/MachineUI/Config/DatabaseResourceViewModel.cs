/*
 * Wraps one database connection entry for editing. A lazily created DataBaseConfigViewModel holds
 * the actual settings, and Id, ResourceName, DBType and DataBaseConfigStr expose them to the UI.
 * Changes inside that config re-raise events for the derived properties, so the summary text stays
 * current. Create and Restore load the view model from a stored DataBaseResource, and the explicit
 * operator copies it back out, including the password that the summary text masks.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.HDA;
using System.ComponentModel;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    public class DatabaseResourceViewModel : ObservableObject
    {
        [AutoViewProperty("ID")]
        public string Id
        {
            get => _Id;
            set
            {
                if (value != _Id)
                {
                    _Id = value;
                    OnPropertyChanged("Id");
                }
            }
        }
        /// <summary>
        /// Each instance starts with a fresh GUID; Restore replaces it with the stored Id.
        /// </summary>
        private string _Id = System.Guid.NewGuid().ToString();

        [AutoViewProperty("连接名称")]
        public string ResourceName { get => DataBaseConfig?.ResourceName; set => DataBaseConfig.ResourceName = value;}

        [AutoViewProperty("数据库类型")]
        public DatabaseType DBType { get => DataBaseConfig.DBType; set => DataBaseConfig.DBType = value; }

        private DataBaseConfigViewModel _DataBaseConfig;
        public DataBaseConfigViewModel DataBaseConfig
        {
            get
            {
                // The config is created on first read and subscribed only here, so every later
                // change to it reaches the handler below.
                if (_DataBaseConfig == null)
                {
                    _DataBaseConfig = new DataBaseConfigViewModel(new DataBaseConfig());
                    _DataBaseConfig.PropertyChanged += _DataBaseConfig_PropertyChanged;
                }
                return _DataBaseConfig;
            }
        }

        private void _DataBaseConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("ResourceName");
            OnPropertyChanged("DBType");
            OnPropertyChanged("DataBaseConfigStr");
        }    

        [AutoViewProperty("连接参数")]
        public string DataBaseConfigStr {
            get 
            {
                // File-based types show only the path. Other types show server, database and user,
                // with the password replaced by one asterisk per character; for example, password
                // "abc" gives "srv;db;sa;***".
                if(_DataBaseConfig.FilePathVisibility == System.Windows.Visibility.Visible)
                {
                    return _DataBaseConfig.FilePath;
                }
                else
                {
                    return $"{_DataBaseConfig.DatabaseServer};{_DataBaseConfig.DataBaseName};{_DataBaseConfig.UserName};{(_DataBaseConfig.Password==null?"":"".PadRight(_DataBaseConfig.Password.Length,'*'))}";
                }
            }
            set
            {
                try
                {
                    // Access and SQLite take the whole text as a file path. Other types split the
                    // text on ';' and fill server, database and user in that order, so the
                    // password is never read back from the masked text. Errors are swallowed:
                    // "srv;db" sets server and database, then index 2 throws and UserName keeps
                    // its old value.
                    if (_DataBaseConfig.DBType == DatabaseType.Access || _DataBaseConfig.DBType == DatabaseType.Sqlite)
                    {
                        _DataBaseConfig.FilePath = value;
                    }
                    else
                    {
                        string[] config_value = value.Split(';');
                        _DataBaseConfig.DatabaseServer = config_value[0];
                        _DataBaseConfig.DataBaseName = config_value[1];
                        _DataBaseConfig.UserName = config_value[2];
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        public static explicit operator DataBaseResource(DatabaseResourceViewModel model)
        {
            // The nested initializer sets properties on the config object that the new
            // DataBaseResource already holds, and it copies the real password rather than the
            // masked text.
            return new DataBaseResource{
                Id = model.Id,
                DataBaseConfig = {
                    ResourceName= model.DataBaseConfig.ResourceName,
                    FilePath= model.DataBaseConfig.FilePath,
                    DatabaseServer= model.DataBaseConfig.DatabaseServer,
                    DataBaseName= model.DataBaseConfig.DataBaseName,
                    UserName = model.DataBaseConfig.UserName,
                    Password= model.DataBaseConfig.Password,
                    DBType=model.DataBaseConfig.DBType
                }
            }; 
        }

        public static DatabaseResourceViewModel Create(DataBaseResource resource)
        {
            DatabaseResourceViewModel viewModel = new DatabaseResourceViewModel();
            viewModel.Restore(resource);
            return viewModel;
        }

        public void Restore(DataBaseResource resource)
        {
            // A null resource leaves the view model untouched, including its freshly generated Id.
            if (resource == null) return;
            Id = resource.Id;
            DataBaseConfig.ResourceName = resource.DataBaseConfig.ResourceName;
            DataBaseConfig.FilePath = resource.DataBaseConfig.FilePath;
            DataBaseConfig.DatabaseServer = resource.DataBaseConfig.DatabaseServer;
            DataBaseConfig.DataBaseName = resource.DataBaseConfig.DataBaseName;
            DataBaseConfig.UserName = resource.DataBaseConfig.UserName;
            DataBaseConfig.Password = resource.DataBaseConfig.Password;
            DataBaseConfig.DBType = resource.DataBaseConfig.DBType;
            // The flags are reset only after all the copies, so the loaded entry reads as
            // unmodified and not new.
            this.IsModified = false;
            this.IsNewItem = false;
        }
    }
}
