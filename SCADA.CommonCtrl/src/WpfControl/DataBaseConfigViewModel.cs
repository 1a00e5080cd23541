using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using System.Windows;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 一个数据库资源(DataBaseConfig)的编辑模型: 编辑副本, Save() 写回原配置
    /// </summary>
    public class DataBaseConfigViewModel : ObservableObject
    {
        private readonly DataBaseConfig config;

        public DataBaseConfigViewModel() : this(new DataBaseConfig())
        {
        }

        public DataBaseConfigViewModel(DataBaseConfig config)
        {
            this.config = config;
            _ResourceName = config.ResourceName;
            _DBType = config.DBType;
            _FilePath = config.FilePath;
            _DatabaseServer = config.DatabaseServer;
            _DataBaseName = config.DataBaseName;
            _UserName = config.UserName;
            _Password = config.Password;
        }

        private string _ResourceName;
        [AutoViewProperty("资源名称", Icon = "Material.Tag")]
        public string ResourceName
        {
            get { return _ResourceName; }
            set { if (value != _ResourceName) { _ResourceName = value; OnPropertyChanged("ResourceName"); } }
        }

        private DatabaseType _DBType;
        [AutoViewProperty("数据库类型", Icon = "Material.Database")]
        public DatabaseType DBType
        {
            get { return _DBType; }
            set
            {
                if (value != _DBType)
                {
                    _DBType = value;
                    OnPropertyChanged("DBType");
                    OnPropertyChanged("FilePathVisibility");
                }
            }
        }

        private string _FilePath;
        [AutoViewProperty("文件路径", Icon = "Material.File", StringType = StringType.IsFilePath, VisibilityBinding = "FilePathVisibility")]
        public string FilePath
        {
            get { return _FilePath; }
            set { if (value != _FilePath) { _FilePath = value; OnPropertyChanged("FilePath"); } }
        }

        private string _DatabaseServer;
        [AutoViewProperty("服务器", Icon = "Material.Server")]
        public string DatabaseServer
        {
            get { return _DatabaseServer; }
            set { if (value != _DatabaseServer) { _DatabaseServer = value; OnPropertyChanged("DatabaseServer"); } }
        }

        private string _DataBaseName;
        [AutoViewProperty("数据库名", Icon = "Material.DatabaseOutline")]
        public string DataBaseName
        {
            get { return _DataBaseName; }
            set { if (value != _DataBaseName) { _DataBaseName = value; OnPropertyChanged("DataBaseName"); } }
        }

        private string _UserName;
        [AutoViewProperty("用户名", Icon = "Material.Account")]
        public string UserName
        {
            get { return _UserName; }
            set { if (value != _UserName) { _UserName = value; OnPropertyChanged("UserName"); } }
        }

        private string _Password;
        [AutoViewProperty("密码", Icon = "Material.Key", IsPassWord = true)]
        public string Password
        {
            get { return _Password; }
            set { if (value != _Password) { _Password = value; OnPropertyChanged("Password"); } }
        }

        /// <summary>
        /// 文件型数据库(Sqlite、Access)才显示文件路径
        /// </summary>
        public Visibility FilePathVisibility => DBType == DatabaseType.Sqlite || DBType == DatabaseType.Access ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// 把编辑的值写回原配置
        /// </summary>
        public void Save()
        {
            config.ResourceName = ResourceName;
            config.DBType = DBType;
            if (FilePath != config.FilePath)
            {
                config.FilePath = FilePath ?? "";
            }
            config.DatabaseServer = DatabaseServer;
            config.DataBaseName = DataBaseName;
            config.UserName = UserName;
            config.Password = Password;
        }

        /// <summary>
        /// 按当前编辑的值连接的数据库
        /// </summary>
        public BaseDB GetDB()
        {
            var current = new DataBaseConfig
            {
                ResourceName = ResourceName,
                DBType = DBType,
                DatabaseServer = DatabaseServer,
                DataBaseName = DataBaseName,
                UserName = UserName,
                Password = Password,
            };
            if (FilePath != null)
            {
                current.FilePath = FilePath;
            }
            return current.GetDB();
        }
    }
}
