using SCADA.CommonLib.Data.DIL;
using System.Data;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Core
{
    [Collection("Core")]
    public class LoginTests
    {
        /// <summary>
        /// The shipped global database lets the default admin log in (initial password, then a changed one) and gives
        /// that user the menu-management menu, as the shell's menu reads it.
        /// </summary>
        [Fact]
        public void DefaultAdminLogsInChangesPasswordAndGetsMenu()
        {
            using (var app = new CoreTestApp())
            {
                var db = (BaseDB)app.RuntimeInfo.GlobalDB;
                Assert.Equal("用户名或密码错误", db.UserLogin("admin", "wrong").ErrorMessage);

                var user = new SysManage.User.User(db);
                Assert.Null(db.UserLogin("admin", "123456", user).ErrorMessage);
                Assert.Equal("admin", user.UserID);

                Assert.Equal("用户名或密码错误", db.PassWordRevise("admin", "wrong", "Admin@2024").ErrorMessage);
                Assert.Null(db.PassWordRevise("admin", "123456", "Admin@2024").ErrorMessage);
                Assert.NotNull(db.UserLogin("admin", "123456").ErrorMessage);
                Assert.Null(db.UserLogin("admin", "Admin@2024").ErrorMessage);

                var menu = db.CreateTable("ID", "V_Sys_F_UserMenu").GetData($"UserID_Str='{user.UserID}' AND AccessType_Int>0 AND MenuType_Int=0 order by ParentMenuShowOrder_Int,OrderOnly_Int");
                var row = Assert.Single(menu.Rows.Cast<DataRow>(), r => r["ActionName_Str"] != System.DBNull.Value);
                Assert.Equal("SCADA_DAQ.Plugin.CoreUI.Menu.UctFrmMenuManage", row["ActionName_Str"]);
            }
        }
    }
}
