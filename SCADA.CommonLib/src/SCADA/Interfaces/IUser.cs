/*
 * Contract holding a user's organisation id, id and name, with login and password-change methods
 * that report success as a bool.
 */
namespace SCADA.Interfaces
{
    /// <summary>
    /// 用于定义每个主程序必须实现的最基本功能
    /// 必须实现的功能：
    ///1.账户切换
    ///2.密码修改
    /// </summary>
    public interface IUser
    {
        int OrgID_Int { get; set; }
        string UserID { get; set; }
        string UserName { get; set; }
        bool PassWordRevise(string userName, string oldPassWord, string newPassWord);

        bool UserLogin(string userName, string passWord);
    }
}
