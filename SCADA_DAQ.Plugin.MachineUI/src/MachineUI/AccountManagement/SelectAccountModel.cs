using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.MachineUI.AccountManagement
{
    /// <summary>
    /// 添加分组成员时的可选用户: 勾选的用户加入当前分组
    /// </summary>
    public class SelectAccountModel : ObservableObject
    {
        private bool _IsChecked;

        public SelectAccountModel(AccountViewModel account)
        {
            ID = account.ID;
            Name = account.Name;
            Desc = account.Desc;
        }

        [AutoViewProperty("ID")]
        public string ID { get; }

        [AutoViewProperty("名称")]
        public string Name { get; }

        [AutoViewProperty("描述")]
        public string Desc { get; }

        public bool IsChecked
        {
            get { return _IsChecked; }
            set { Set(ref _IsChecked, value); }
        }
    }
}
