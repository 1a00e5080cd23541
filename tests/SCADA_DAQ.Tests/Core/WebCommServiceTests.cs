using Newtonsoft.Json.Linq;
using SCADA.CommonLib;
using SCADA.CommonLib.Service;
using SCADA_DAQ.Plugin.Core.Service;
using System;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Core
{
    [Collection("Core")]
    public class WebCommServiceTests
    {
        private static JToken Data(string method, params object[] paras)
        {
            var response = CoreTestApp.Call(method, paras);
            Assert.True(response.IsSucceed, $"{method}: {response.Error?.Message}");
            return response.Data == null ? null : JToken.FromObject(response.Data);
        }

        private static JToken One(JToken list)
        {
            Assert.True(list.Count() == 1, list.ToString());
            return list.First();
        }

        /// <summary>The rows besides the shipped default admin (user and role "admin").</summary>
        private static JToken NotAdmin(JToken list, string idField)
        {
            return new JArray(list.Where(t => (string)t[idField] != "admin"));
        }

        private static void Succeeded(string method, object para)
        {
            var result = Data(method, para);
            Assert.True((bool)result["IsSucceed"], $"{method}: {result}");
        }

        /// <summary>
        /// App info, icons, date ranges; an org, a role, two web menus granted to the role, a user in the role,
        /// and that user's web menu tree; edits and deletes.
        /// </summary>
        [Fact]
        public void AppInfoMenusAndRbacCrud()
        {
            using (var app = new CoreTestApp())
            {
                var service = CoreServices.Start<WebCommService>(app);
                try
                {
                    Assert.Equal("SCADA_DAQ", (string)Data("GetAppInfo")["ProductName"]);
                    Assert.True(CoreTestApp.Call("GetIcon", "Material.TagOutline").IsSucceed);
                    var range = Data("GetDateRange", (int)DateRangeInterval.ThisMonth);
                    Assert.Equal(1, ((DateTime)range["StartDate"]).Day);
                    Assert.Equal(((DateTime)range["StartDate"]).AddMonths(1).AddSeconds(-1), (DateTime)range["EndDate"]);

                    Succeeded("EditOrg", new { OrgCode = 10, OrgName = "总厂" });
                    var org = One(Data("GetOrgList", new { })["Datas"]);
                    Assert.Equal("总厂", (string)org["OrgName"]);
                    Succeeded("EditRole", new { RoleName = "操作员", OrgId = 10, IsEnable = true });
                    var role = One(NotAdmin(Data("GetRoleList", new { })["Datas"], "RoleID"));
                    string roleId = (string)role["RoleID"];
                    Assert.False(string.IsNullOrEmpty(roleId));
                    Succeeded("EditRole", new { ID = (long)role["ID"], RoleID = roleId, RoleName = "班长", OrgId = 10 });
                    Assert.Equal("班长", (string)One(NotAdmin(Data("GetRoleList", new { })["Datas"], "RoleID"))["RoleName"]);

                    Succeeded("EditMenu", new { MenuType = 1, MenuId = "m1", MenuName = "系统", UrlPath = "system", ShowOrder = 1 });
                    Succeeded("EditMenu", new { MenuType = 1, MenuId = "m2", ParentMenuId = "m1", MenuName = "用户", ActionName = "/rbac/UctFrmUser.vue", UrlPath = "user", ShowOrder = 1 });
                    Assert.Equal(2, Data("GetMenuList", new { MenuType = 1 })["Datas"].Count());
                    // besides the shipped desktop menus "系统管理" / "菜单管理"
                    var roleMenus = new JArray(Data("GetRoleMenuList", roleId)["Datas"].Where(t => (string)t["MenuName"] != "菜单管理" && (string)t["MenuName"] != "系统管理"));
                    Assert.Equal(2, roleMenus.Count());
                    foreach (var roleMenu in roleMenus)
                        Succeeded("UpdateRoleMenu", new { ID = (long)roleMenu["ID"], AccessType = 1, CanClose = true });

                    Succeeded("EditUserInfo", new { UserName = "张三", OrgId = 10, RoleList = new[] { roleId } });
                    var user = One(NotAdmin(Data("GetUserList", new { })["Datas"], "UserID"));
                    Assert.Equal(new[] { roleId }, user["RoleList"].Select(t => (string)t));
                    Assert.False(CoreTestApp.Call("EditUserInfo", new { UserName = "张三", OrgId = 10, RoleList = new string[0] }).IsSucceed);

                    var menu = One(Data("GetUserMenu", (string)user["UserID"]));
                    Assert.Equal("系统", (string)menu["name"]);
                    Assert.Equal("/system/user", (string)menu["redirect"]);
                    Assert.Equal("views/rbac/UctFrmUser.vue", (string)One(menu["children"])["component"]);

                    Assert.True((bool)Data("DeleteUserInfo", (object)new[] { new { ID = (long)user["ID"] } }));
                    Assert.True((bool)Data("DeleteRole", (object)new[] { new { ID = (long)role["ID"] } }));
                    Assert.True((bool)Data("DeleteOrg", (object)new[] { new { ID = (long)org["ID"] } }));
                    Assert.Empty(Data("GetOrgList", new { })["Datas"]);
                }
                finally
                {
                    service.Stop();
                }
            }
        }
    }
}
