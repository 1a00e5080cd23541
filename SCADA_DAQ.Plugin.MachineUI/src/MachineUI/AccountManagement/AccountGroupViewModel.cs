/*
 * Builds editable view models for account groups and their accounts from stored configuration
 * objects. Create makes a new instance and passes it to Restore, which copies the configured
 * values across and builds one AccountViewModel per configured account through that class's own
 * Create. It then clears the deleted, new and modified flags so the result reads as a loaded,
 * unchanged item. Property setters raise a change notification only when the value actually
 * differs.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SCADA_DAQ.Plugin.MachineUI.AccountManagement
{
    public class AccountGroupViewModel: BaseAccountViewModel
    {
        /// <summary>
        /// Backing field for AccountIds; it stays null until Restore or the setter assigns it.
        /// </summary>
        string _accountIds;
        /// <summary>
        /// Has no default, so it is null for a group built without Restore; Restore copies the
        /// configured group ID into it.
        /// </summary>
        public string ID { get; set; }

        public static AccountGroupViewModel Create(AccountGroupConfig model)
        {
            AccountGroupViewModel result = new AccountGroupViewModel();
            result.Restore(model);
            return result;
        }

        /// <summary>
        /// 关联账号Id
        /// </summary>
        [AutoViewProperty("用户")]
        public string AccountIds
        {
            get
            {
                return _accountIds;
            }
            set
            {
                if (_accountIds != value)
                {
                    _accountIds = value;
                    OnPropertyChanged("AccountIds");
                }
            }
        }

        public ObservableCollection<AccountViewModel> Accounts { get; set; } = new ObservableCollection<AccountViewModel>();
        public void Restore(AccountGroupConfig accountGroup)
        {
            // A null config leaves the instance untouched, so Create then returns a view model
            // with default values rather than failing.
            if (accountGroup == null)
            {
                return;
            }
            this.ID = accountGroup.ID;
            this.Name = accountGroup.Name;
            this.Desc = accountGroup.Desc;
            this.IsEnable = accountGroup.IsEnable;
            // Replaces the collection with a new one instead of refilling the existing one, so
            // anything still holding the old collection keeps the old items.
            this.Accounts = new ObservableCollection<AccountViewModel>(accountGroup.Accounts.Select(a => AccountViewModel.Create(a)));
            // Joins account Names with commas: accounts named A and B give "A,B", and a group with
            // no accounts gives an empty string.
            this.AccountIds = string.Join(",", accountGroup.Accounts.Select(t=> t.Name));
            // The flags are set after all the assignments, so the view model ends not deleted, not
            // new and unmodified, whatever the assignments above did.
            this.IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }
    }

    /// <summary>
    /// 用户信息
    /// </summary>
    public class AccountViewModel : BaseAccountViewModel
    {
        /// <summary>
        /// Backing fields for the three messaging IDs below; each setter compares against its field
        /// to decide whether to notify.
        /// </summary>
        public string _DingDingID;
        public string _FeiShuID;
        public string _WxID;

        public static AccountViewModel Create(AccountInfoConfig accountInfo)
        {
            AccountViewModel result = new AccountViewModel();
            result.Restore(accountInfo);
            return result;
        }

        public void Restore(AccountInfoConfig account)
        {
            if (account == null)
            {
                return;
            }
            this.ID = account.ID;
            this.Name = account.Name;
            this.AccountType = account.AccountType;
            this.Desc = account.Desc;
            this.IsEnable = account.IsEnable;
            this.DingDingID = account.DingDingID;
            this.FeiShuID = account.FeiShuID;
            this.WxID = account.WxID;
            this.IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }

        /// <summary>
        /// 钉钉ID
        /// </summary>
        [AutoViewProperty("钉钉ID", Icon ="Material.ArrowCollapseUp", ToolTip ="钉钉ID同手机号")]
        [System.Xml.Serialization.XmlAttribute]
        public string DingDingID
        {
            get
            {
                return _DingDingID;
            }

            set
            {
                if (value != _DingDingID)
                {
                    _DingDingID = value;
                    OnPropertyChanged("DingDingID");
                }
            }
        }
        /// <summary>
        /// 飞书ID
        /// </summary>
        [AutoViewProperty("飞书ID", Icon = "Material.ArrowCollapseUp", ToolTip = "飞书内部ID,不同于手机号")]
        [System.Xml.Serialization.XmlAttribute]
        public string FeiShuID
        {
            get
            {
                return _FeiShuID;
            }

            set
            {
                if (value != _FeiShuID)
                {
                    _FeiShuID = value;
                    OnPropertyChanged("FeiShuID");
                }
            }
        }
        /// <summary>
        /// 微信ID
        /// </summary>
        [AutoViewProperty("企业微信ID", Icon ="Material.ArrowCollapseUp",ToolTip ="企业微信ID为手机号")]
        [System.Xml.Serialization.XmlAttribute]
        public string WxID
        {
            get
            {
                return _WxID;
            }

            set
            {
                if (value != _WxID)
                {
                    _WxID = value;
                    OnPropertyChanged("WxID");
                }
            }
        }
        /// <summary>
        /// XmlSerializer writes this as an attribute. A new instance gets a 32-character hex GUID
        /// without hyphens, and Restore replaces it with the configured ID.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ID { get; set; } = Guid.NewGuid().ToString("N");
    }
}
