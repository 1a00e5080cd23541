/*
 * Tracks the locally logged-in user and drives login, logout and password change against a BaseDB,
 * raising events and property changes as the state moves. UserLogin asks the database to
 * authenticate and sets IsLogged. It then refuses the fixed initial password or any password
 * shorter than six characters, showing a message and invoking the password-revise callback;
 * otherwise it sets UserName and raises LoginSucess. Logout clears the saved credentials in
 * XmlUserConfig, gives the database a new ClientID, clears the identity fields and raises
 * Logouted. The view side supplies TryLoginHandler, PassWordReviseHandler and MidCheckHandler, and
 * the matching methods only forward to them.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using SCADA.Interfaces;
using System;
using System.Windows;

namespace SysManage.User
{
    public class User : ObservableObject, IUser
    {
        /// <summary>
        /// Backing field for IsLogged.
        /// </summary>
        private  bool _status;
        /// <summary>
        /// 是否是Admin用户
        /// </summary>
        public bool Administrator { get; private set; }
        /// <summary>
        /// 用户权限，字符串格式
        /// </summary>
        public string UserGroup_Str { get; private set; }
        /// <summary>
        /// 子库代码
        /// </summary>
        public string SubINVID_Str { get; private set; }

        /// <summary>
        /// Receives the new user name, which is an empty string on logout.
        /// </summary>
        public delegate void UserChangedEventHandler(string userName);

        public  event UserChangedEventHandler UserChanged;

        /// <summary>
        /// 本地是否处于登录状态，该状态只与本地登录有关系，对其他终端无过多影响
        /// </summary>
        public bool IsLogged
        {
            get => _status;
            private set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("IsLogged");
                }
            }
        }

        public string PassWord { get; set; }

        public  event EventHandler LoginSucess;

        public  event EventHandler Logouted;
        /// <summary>
        /// 组织ID
        /// </summary>
        private int _orgId_int;
        public int OrgID_Int 
        {
            get => _orgId_int;
            set 
            {
                if (value != _orgId_int)
                {
                    _orgId_int = value;
                    OnPropertyChanged("OrgID_Int");
                }
            }
        }

        private string _userId;
        /// <summary>
        /// 当前用户用户名
        /// </summary>
        public  string UserName
        {
            get => _userId;
            // Unlike UserID, there is no equality check here. Every assignment raises
            // PropertyChanged and UserChanged, even when the name is the same.
            set
            {
                _userId = value;
                OnPropertyChanged("UserName");
                UserChanged?.Invoke(value);
            }
        }
        private string _UserID;
        /// <summary>
        /// 当前用户Id
        /// </summary>
        public string UserID
        {
            get => _UserID;
            set
            {
                if (value != _UserID)
                {
                    _UserID = value;
                    OnPropertyChanged("UserID");
                }
            }
        }

        /// <summary>
        /// 修改密码视图回调
        /// </summary>
        public Action PassWordReviseHandler{ get; set; }
        /// <summary>
        /// 尝试登录
        /// </summary>
        public Action TryLoginHandler { get; set; }
        /// <summary>
        /// 登录过程中间检查 返回True 就继续登录, 返回False 就阻止继续登录
        /// </summary>
        public Func<bool> MidCheckHandler { get; set; }

        /// <summary>
        /// 触发修改密码回调
        /// </summary>
        public void PassWordRevise() 
        {
            PassWordReviseHandler?.Invoke();
        }

        //通知全局用户退出登录
        public void Logout()
        {
            // Clears the stored name, the encrypted password and the auto-login and
            // remember-password flags before the in-memory state, so the next start has no saved
            // credentials to use.
            XmlUserConfig.SetUserCfg<string>("User.UserName", "");
            XmlUserConfig.SetEncryptCfg<string>("User.PassWord", "");
            XmlUserConfig.SetUserCfg<bool>("User.AutoLogin", false);
            XmlUserConfig.SetUserCfg<bool>("User.RemberPassWord", false);
            if (dilDB != null)
            {
                // Skipped when the parameterless constructor was used, because dilDB is then null.
                dilDB.ClientID = System.Guid.NewGuid();
            }
            UserID = "";
            UserName = "";
            // Set after the name and ID are cleared, so IsLogged listeners see the empty values.
            IsLogged = false;
            Logouted?.Invoke(this, null);
        }
        //通知全局进行登录
        public void TryLogin()
        {
            TryLoginHandler?.Invoke();
        }

        /// <summary>
        /// 登录过程中间检查
        /// </summary>
        /// <returns>返回True 就继续登录, 返回False 就阻止继续登录</returns>
        public bool MidCheckLogin()
        {
            // Returns false when no handler is registered, so login is blocked unless a check is
            // supplied.
            return MidCheckHandler?.Invoke()??false;
        }

        private  void ErrorNotiry(string msg)
        {
            // Reads Application.Current.MainWindow, so it needs a running WPF application and has
            // to be called on its UI thread.
            MessageBox.Show(Application.Current.MainWindow, msg);
        }
        /// <summary>
        /// 修改登录密码
        /// </summary>
        public bool PassWordRevise(string userName, string oldPassWord, string newPassWord)
        {            
            // Requires a BaseDB from the other constructor. Success means only that ErrorMessage
            // is null.
            var result = dilDB.PassWordRevise(userName, oldPassWord, newPassWord);
            if (result.ErrorMessage == null)
            {
                return true;
            }
            else
            {
                ErrorNotiry(result.ErrorMessage);
                return false;
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        public  bool UserLogin(string userName, string passWord)
        {
            try
            {
                // Passes this user to the database call. A null result, including when dilDB is
                // null, is reported as a configuration error.
                var _result = dilDB?.UserLogin(userName, passWord,this);
                if (_result != null &&  _result.ErrorMessage == null)
                {

                    // Set before the password-policy checks below, which return false without
                    // resetting it or setting UserName.
                    IsLogged = true;
                    if (passWord == "123456")
                    {
                        ErrorNotiry("请修改你的密码，初始密码不能操作，请修改密码");
                        PassWordRevise();
                        return false;
                    }
                    // Checked after the fixed initial value. For example, a five-character
                    // password fails here.
                    if (passWord.Length < 6)
                    {
                        ErrorNotiry("密码长度低于6不能操作，请修改密码");
                        PassWordRevise();
                        return false;
                    }
                    // Assigned only on full success, which raises UserChanged before LoginSucess.
                    UserName = userName;
                    LoginSucess?.Invoke(this, null);
                    return true;
                }
                else 
                {
                        ErrorNotiry(_result==null?"数据库配置不正确": _result.ErrorMessage);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by an event handler, is shown as a message
                // and reported as a failure.
                ErrorNotiry($"登录失败,原因:{ex}");
                return false;
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, which does nothing else.
        /// </summary>
        public User(BaseDB dil):this()
        {
            dilDB = dil;
        }
        public User()
        {
            
        }

        /// <summary>
        /// Set only by the BaseDB constructor and null otherwise. UserLogin guards it with ?., and
        /// Logout checks it explicitly.
        /// </summary>
        private readonly BaseDB dilDB;
    }
}
