/*
 * Holds one configured service as an editable, change-notifying record whose Column attributes
 * name its stored columns. Assigning Type builds a throwaway instance of the service class to
 * learn its configuration class. It then sets ConfigType, ClassName and, when empty, ServiceName.
 * Setting ClassName resets ServiceConfig to the JSON of a default configuration object.
 * ParaEditCommand turns ServiceConfig back into an object of ConfigType for a modal editor and
 * stores the edited result as JSON.
 */
namespace SCADA_DAQ.Plugin.CoreUI.SystemJob
{
    using SCADA.CommonCtrl;
    using SCADA.CommonCtrl.Wpf;
    using SCADA.CommonCtrl.WpfControl;
    using SCADA.CommonLib;
    using SCADA.CommonLib.Helper;
    using SCADA.CommonLib.Service;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public class ServiceViewModel : ObservableObject
    {
        private Type _ConfigType;
        private long _ID;
        private DelegateCommand _ParaEditCommand;
        private Type _Type;
        private string _ClassName;
        private string _ServiceName;
        private string _ServiceDescribe;
        private bool _IsEnable;
        private int _StartSquence;
        private int _StartDelay;
        private string _ServiceConfig;

        public ServiceViewModel()
        {
            // Deserializes the stored JSON into ConfigType. When that yields null, a default
            // instance is created and the editor's IsValueChanged flag is set, so a fresh default
            // counts as a change. The JSON is replaced only when the dialog returns true. The
            // command is enabled only while ConfigType is non-null.
            this.ParaEditCommand = new DelegateCommand(delegate {
                bool isValueChanged = false;
                ObservableObject target = (ObservableObject) JsonHelper.JsonDeserialize(this.ServiceConfig, this.ConfigType);
                if (target == null)
                {
                    target = (ObservableObject) Activator.CreateInstance(this.ConfigType);
                    isValueChanged = true;
                }
                if (new AutoView(target) { IsValueChanged = isValueChanged }.ShowDialog("服务参数设置").GetValueOrDefault())
                {
                    this.ServiceConfig = JsonHelper.JsonSerialize<ObservableObject>(target);
                }
            }, () => this.ConfigType != null) { 
                ButtonKind = ButtonKind.Parameter,
                DisplayModel = DisplayModel.Text
            };
        }

        public Type ConfigType
        {
            get => 
                this._ConfigType;
            set
            {
                if (value != this._ConfigType)
                {
                    this._ConfigType = value;
                    base.OnPropertyChanged("ConfigType");
                }
            }
        }

        public long ID
        {
            get => 
                this._ID;
            set
            {
                if (value != this._ID)
                {
                    this._ID = value;
                    base.OnPropertyChanged("ID");
                }
            }
        }

        public DelegateCommand ParaEditCommand
        {
            get => 
                this._ParaEditCommand;
            set
            {
                if (!ReferenceEquals(value, this._ParaEditCommand))
                {
                    this._ParaEditCommand = value;
                    base.OnPropertyChanged("ParaEditCommand");
                }
            }
        }

        /// <summary>
        /// Picks the first constructor, public or not, that takes no parameters. Without one, the
        /// base class must be generic: its first type argument is instantiated as the configuration
        /// object and passed to a one-argument constructor. For example, a service deriving from
        /// Base&lt;TConfig&gt; receives a new TConfig. A non-generic base with no parameterless
        /// constructor throws NotSupportedException.
        /// </summary>
        [AutoViewProperty("服务类型", StringType=StringType.None, Icon="CallMerge"), Required]
        public Type Type
        {
            get => 
                this._Type;
            set
            {
                if (value != this._Type)
                {
                    this._Type = value;
                    base.OnPropertyChanged("Type");
                    IService service = null;
                    ConstructorInfo[] constructors = this._Type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ConstructorInfo info2 = null;
                    foreach (ConstructorInfo info3 in constructors)
                    {
                        if (info3.GetParameters().Length == 0)
                        {
                            info2 = info3;
                            break;
                        }
                    }
                    if (null == info2)
                    {
                        Type baseType = this._Type.BaseType;
                        if (!baseType.IsGenericType)
                        {
                            throw new NotSupportedException($"Service {this._Type.FullName} 没有默认构造函数");
                        }
                        object configObject = Activator.CreateInstance(baseType.GetGenericArguments()[0]);
                        service = (IService) Activator.CreateInstance(this._Type, new object[] { configObject });
                    }
                    else
                    {
                        service = (IService) info2.Invoke(null);
                        // A service built without arguments gets a fresh default configuration
                        // object when it declares a ConfigType.
                        if (service?.ConfigType != null)
                        {
                            service.ServiceConfig = (ObservableObject) Activator.CreateInstance(service.ConfigType);
                        }
                    }
                    // ConfigType must be assigned before ClassName, because the ClassName setter
                    // uses it to build the default ServiceConfig.
                    this.ConfigType = service.ConfigType;
                    this.ClassName = this._Type.FullName;
                    string displayName = this._Type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName;
                    // The class's DisplayName becomes the service name only when it exists and no
                    // name is set yet, so a stored or typed name is kept.
                    if (!string.IsNullOrEmpty(displayName) && string.IsNullOrEmpty(this.ServiceName))
                    {
                        this.ServiceName = displayName;
                    }
                }
            }
        }

        [Column("ServiceType_Str")]
        public string ClassName
        {
            get => 
                this._ClassName;
            set
            {
                // Every real change of ClassName discards the current ServiceConfig and replaces
                // it with the serialized default ConfigType object, or null when ConfigType is
                // unset. Configuration assigned before ClassName is therefore lost, while
                // assigning the same name again keeps it.
                if (value != this._ClassName)
                {
                    this._ClassName = value;
                    base.OnPropertyChanged("ClassName");
                    if (this.ConfigType != null)
                    {
                        this.ServiceConfig = JsonHelper.JsonSerialize<object>(Activator.CreateInstance(this.ConfigType));
                    }
                    else
                    {
                        this.ServiceConfig = null;
                    }
                }
            }
        }

        [AutoViewProperty("服务名称", Icon="Server"), Column("ServiceName_Str"), Required]
        public string ServiceName
        {
            get => 
                this._ServiceName;
            set
            {
                if (value != this._ServiceName)
                {
                    this._ServiceName = value;
                    base.OnPropertyChanged("ServiceName");
                }
            }
        }

        [AutoViewProperty("服务描述", Icon="FileAlertOutline"), Column("ServiceDescribe_Str")]
        public string ServiceDescribe
        {
            get => 
                this._ServiceDescribe;
            set
            {
                if (value != this._ServiceDescribe)
                {
                    this._ServiceDescribe = value;
                    base.OnPropertyChanged("ServiceDescribe");
                }
            }
        }

        [AutoViewProperty("启用", Icon="CheckboxMarkedOutline"), Column("IsEnable_Bit")]
        public bool IsEnable
        {
            get => 
                this._IsEnable;
            set
            {
                if (value != this._IsEnable)
                {
                    this._IsEnable = value;
                    base.OnPropertyChanged("IsEnable");
                }
            }
        }

        [AutoViewProperty("启动顺序", Icon="FormatListNumbered"), Column("StartSquence_Int")]
        public int StartSquence
        {
            get => 
                this._StartSquence;
            set
            {
                if (value != this._StartSquence)
                {
                    this._StartSquence = value;
                    base.OnPropertyChanged("StartSquence");
                }
            }
        }

        [AutoViewProperty("延迟启动", Icon="CameraTimer"), Column("StartDelay_Int")]
        public int StartDelay
        {
            get => 
                this._StartDelay;
            set
            {
                if (value != this._StartDelay)
                {
                    this._StartDelay = value;
                    base.OnPropertyChanged("StartDelay");
                }
            }
        }

        /// <summary>
        /// JSON text of the configuration object; read-only in the editor and edited through
        /// ParaEditCommand, named by string in CommandBindingPath.
        /// </summary>
        [AutoViewProperty("服务参数", Icon="设置", CommandBindingPath="ParaEditCommand", RowSpan=3, IsReadOnly=true), Column("ServiceConfig_Str")]
        public string ServiceConfig
        {
            get => 
                this._ServiceConfig;
            set
            {
                if (value != this._ServiceConfig)
                {
                    this._ServiceConfig = value;
                    base.OnPropertyChanged("ServiceConfig");
                }
            }
        }
    }
}
