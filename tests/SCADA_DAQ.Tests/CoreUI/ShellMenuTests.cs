using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Core.MenuManage;
using SCADA_DAQ.Tests.Core;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.CoreUI
{
    [Collection("Core")]
    public class ShellMenuTests
    {
        /// <summary>
        /// The shell's menu for the default admin, read as the menu views read it (user menu view, rows mapped to
        /// MenuInfoModel, the highest right per menu): the menu-management screen sits in a group (the menu views list
        /// only grouped entries), opens by its class name and gives the admin right.
        /// </summary>
        [Fact]
        public void DefaultAdminMenuIsGroupedAndGrantsAdmin()
        {
            using (var app = new CoreTestApp())
            {
                var dt = app.RuntimeInfo.GlobalDB.CreateTable("ID", "V_Sys_F_UserMenu").GetData("UserID_Str='admin' AND AccessType_Int>0 AND MenuType_Int=0 order by ParentMenuShowOrder_Int,OrderOnly_Int");
                var src = dt.DtToList<MenuInfoModel>().ToLookup(t => t.MenuID).Select(t => t.OrderBy(p => p.AccessType).Last()).ToList();

                var screen = Assert.Single(src, t => !string.IsNullOrEmpty(t.ActionName));
                Assert.Equal("菜单管理", screen.MenuName);
                Assert.Equal("SCADA_DAQ.Plugin.CoreUI.Menu.UctFrmMenuManage", screen.ActionName);
                Assert.StartsWith(app.RuntimeInfo.MenuNameMatch, screen.ActionName.Split('.').Last());
                Assert.False(string.IsNullOrEmpty(screen.ParentMenuName));
                Assert.Equal(AccessTypes.Administrator, (AccessTypes)System.Convert.ToInt32(screen.AccessType));
                // the group the screen sits in is in the list too (its icon is copied from its first screen)
                Assert.Contains(src, t => t.MenuID == screen.ParentMenu);
            }
        }
    }
}
