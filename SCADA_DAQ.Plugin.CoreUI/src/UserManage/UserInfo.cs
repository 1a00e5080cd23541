namespace SCADA_DAQ.Plugin.CoreUI.UserManage
{
    using SCADA.CommonLib;
    using SCADA.CommonLib.Data.DIL;
    using SCADA_DAQ.Plugin.Core.Rabc.Org;
    using SCADA_DAQ.Plugin.Core.Rabc.Role;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    public class UserInfo : ObservableObject
    {
        private int _OrgId;
        private List<OrgModel> _OrgSrc;
        private ObservableCollection<RoleInfoModel> _RoleList = new ObservableCollection<RoleInfoModel>();
        public string _UserName;
        public string _UserID;
        private List<RoleInfoModel> _RoleSource;
        private int _LastLoginCount;
        private DateTime _LastLoginTime;
        private bool _IsEnable;
        private string _Remark;

        /// <summary>
        /// 构造方法
        /// </summary>
        public UserInfo()
        {
        }

       

        public UserInfo(string UserID)
        {
            this.UserID = UserID;
        }

        public long ID { get; set; }

        /// <summary>
        /// Per the attribute, the organisation picker lists OrgSrc, shows each OrgName and stores
        /// the selected OrgCode in this integer.
        /// </summary>
        [AutoViewProperty("组织", LanguageSourceKey = "SysCfg_Org", Icon = "组织", StringType = StringType.None, OptionItemsSource = "OrgSrc", DisplayMemberPath = "OrgName", SelectedValuePath = "OrgCode"), Column("OrgID_Int")]
        public int OrgId
        {
            get => 
                this._OrgId;
            set
            {
                if (value != this._OrgId)
                {
                    this._OrgId = value;
                    base.OnPropertyChanged("OrgId");
                }
            }
        }

        public List<OrgModel> OrgSrc
        {
            get => 
                this._OrgSrc;
            set
            {
                if (!ReferenceEquals(value, this._OrgSrc))
                {
                    this._OrgSrc = value;
                    base.OnPropertyChanged("OrgSrc");
                }
            }
        }

        [AutoViewProperty("用户", LanguageSourceKey="SysCfg_User", Icon="用户"), StringType(StringType.IsNotNullOrEmpty), Column("UserName_Str")]
        public string UserName
        {
            get => 
                this._UserName;
            set
            {
                if (this._UserName != value)
                {
                    this._UserName = value;
                    base.OnPropertyChanged("UserName");
                }
            }
        }

        [Column("UserID_Str")]
        public string UserID
        {
            get => 
                this._UserID;
            set
            {
                if (this._UserID != value)
                {
                    this._UserID = value;
                    base.OnPropertyChanged("UserID");
                }
            }
        }

        [AutoViewProperty("角色", LanguageSourceKey="SysCfg_Role", Icon="组织")]
        public ObservableCollection<RoleInfoModel> RoleList
        {
            get => 
                this._RoleList;
            set
            {
                // Only collections assigned through this setter get the change handler. The empty
                // collection created with the object has none, so changes to it update no database
                // rows.
                if (!ReferenceEquals(this._RoleList, value))
                {
                    this._RoleList = value;
                    base.OnPropertyChanged("RoleList");
                    this._RoleList.CollectionChanged += new NotifyCollectionChangedEventHandler(this._RoleList_CollectionChanged);
                }
            }
        }

        public List<RoleInfoModel> RoleSource
        {
            get => 
                this._RoleSource;
            set
            {
                if (!ReferenceEquals(value, this._RoleSource))
                {
                    this._RoleSource = value;
                    base.OnPropertyChanged("RoleSource");
                }
            }
        }

        /// <summary>
        /// Every change recomputes the whole split rather than applying only the added or removed
        /// item: all RoleList roles are enabled and roles in RoleSource but not in RoleList are
        /// disabled. For example, RoleSource {R1,R2,R3} with RoleList {R1} sets rows matching
        /// UserID_Str='u' AND RoleID_Str in ('R1') to true and in ('R2','R3') to false. Except
        /// matches roles by RoleInfoModel equality.
        /// </summary>
        private void _RoleList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IEnumerable<RoleInfoModel> enumerable = this.RoleSource.Except<RoleInfoModel>(this.RoleList);
            List<string> enabledRoles = (from t in this._RoleList select QuoteSql(t.RoleID)).ToList();
            List<string> disabledRoles = (from t in enumerable select QuoteSql(t.RoleID)).ToList();
            // Each update is skipped when its list is empty, so no statement with an empty in-list
            // is built. Clearing RoleList therefore runs only the disable update.
            if (enabledRoles.Count > 0)
            {
                Env.Sys_User_UserRole.Update("UserID_Str=" + QuoteSql(this.UserID) + " AND RoleID_Str in (" + string.Join(",", enabledRoles) + ")", new UpdateItem[] { new UpdateItem("IsEnable_Bit", true) });
            }
            if (disabledRoles.Count > 0)
            {
                Env.Sys_User_UserRole.Update("UserID_Str=" + QuoteSql(this.UserID) + " AND RoleID_Str in (" + string.Join(",", disabledRoles) + ")", new UpdateItem[] { new UpdateItem("IsEnable_Bit", false) });
            }
        }

        /// <summary>
        /// Wraps the value's text in single quotes and doubles any quote inside it, so O'Neil
        /// becomes 'O''Neil' and can sit in the condition as one string literal.
        /// </summary>
        private static string QuoteSql(object value)
        {
            return "'" + Convert.ToString(value).Replace("'", "''") + "'";
        }

        [AutoViewProperty("最近登录次数"), Column("LoginCount_Int")]
        public int LastLoginCount
        {
            get => 
                this._LastLoginCount;
            set
            {
                if (value != this._LastLoginCount)
                {
                    this._LastLoginCount = value;
                    base.OnPropertyChanged("LastLoginCount");
                }
            }
        }

        [AutoViewProperty("最后登录时间"), Column("LastLoginDateTime_Dt")]
        public DateTime LastLoginTime
        {
            get => 
                this._LastLoginTime;
            set
            {
                if (value != this._LastLoginTime)
                {
                    this._LastLoginTime = value;
                    base.OnPropertyChanged("LastLoginTime");
                }
            }
        }

        [Column("IsEnable_Bit")]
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

        [Column("Remark_Str")]
        public string Remark
        {
            get => 
                this._Remark;
            set
            {
                if (value != this._Remark)
                {
                    this._Remark = value;
                    base.OnPropertyChanged("Remark");
                }
            }
        }
    }
}
