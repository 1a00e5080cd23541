using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.AccountManagement
{
    /// <summary>
    /// 用户与用户组编辑的公共部分: 名称在用户和用户组中均不能重复(见 DeviceCfgViewModel.AccountConfigCheck)
    /// </summary>
    public class BaseAccountViewModel : ObservableObject
    {
        private string _Name;
        private string _Desc;
        private bool _IsEnable = true;
        private AccountType _AccountType;

        public BaseAccountViewModel()
        {
            _AccountType = this is AccountViewModel ? AccountType.User : AccountType.Group;
        }

        [AutoViewProperty("名称")]
        [Required]
        [System.Xml.Serialization.XmlAttribute]
        public string Name
        {
            get { return _Name; }
            set { Set(ref _Name, value); }
        }

        [AutoViewProperty("描述")]
        [System.Xml.Serialization.XmlAttribute]
        public string Desc
        {
            get { return _Desc; }
            set { Set(ref _Desc, value); }
        }

        [AutoViewProperty("启用")]
        [System.Xml.Serialization.XmlAttribute]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set { Set(ref _IsEnable, value); }
        }

        [AutoViewProperty("类型", IsReadOnly = true)]
        public AccountType AccountType
        {
            get { return _AccountType; }
            set { Set(ref _AccountType, value); }
        }
    }
}
