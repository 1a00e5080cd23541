/*
 * Serves the web front end over RPC: it reads and edits the menu, user, role and organisation
 * tables in the global database and builds each user's navigation tree. Start binds one table
 * handle per source over the global database and then registers the service with the RPC service;
 * Stop unregisters it. The list methods point a query model's SourceTable at one of those handles
 * and block on the result, so they need Start to have run first. The edit methods reject input
 * with a validation error, insert when ID is 0, and otherwise update a fixed set of columns.
 * GetUserMenu turns the user's menu rows into a two-level tree of groups and pages.
 */
using Newtonsoft.Json.Linq;
using SCADA.CommonLib;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.Helper.WebHelper;
using SCADA.CommonLib.Service;
using SCADA.CommonLib.CommonModel;
using SCADA_DAQ.Plugin.Core.MenuManage;
using SCADA_DAQ.Plugin.Core.Rabc.Org;
using SCADA_DAQ.Plugin.Core.Rabc.Role;
using SCADA_DAQ.Plugin.Core.Rabc.User;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SCADA_DAQ.Plugin.Core.Service
{
    /// <summary>
    /// Web公共服务
    /// </summary>
    [DisplayName("Web公共服务")]
    public class WebCommService : BaseService<WebCommServiceConfig>
    {
        /// <summary>
        /// SVG path data used as the icon of a top-level group whose MenuIcon is empty, instead of
        /// looking an icon up through the icon helper.
        /// </summary>
        const string GroupSvg = "M7,5H21V7H7V5M7,13V11H21V13H7M4,4.5A1.5,1.5 0 0,1 5.5,6A1.5,1.5 0 0,1 4,7.5A1.5,1.5 0 0,1 2.5,6A1.5,1.5 0 0,1 4,4.5M4,10.5A1.5,1.5 0 0,1 5.5,12A1.5,1.5 0 0,1 4,13.5A1.5,1.5 0 0,1 2.5,12A1.5,1.5 0 0,1 4,10.5M7,19V17H21V19H7M4,16.5A1.5,1.5 0 0,1 5.5,18A1.5,1.5 0 0,1 4,19.5A1.5,1.5 0 0,1 2.5,18A1.5,1.5 0 0,1 4,16.5Z";
        #region 缓存源
        /// <summary>
        /// Table handles stay null until Start assigns them; each is created with "ID" as the key
        /// argument.
        /// </summary>
        private BaseTable V_Sys_F_UserMenu;
        private BaseTable V_Sys_F_UserRole;
        private BaseTable Sys_WebMenuSrc;
        private BaseTable V_User_D_UserInfo;
        private BaseTable Sys_User_RoleInfo;
        private BaseTable Base_Org;
        private BaseTable Sys_Menu_Info;
        private BaseTable V_Sys_F_MenuInfo;
        private BaseTable V_Sys_F_RoleMenu;

        /// <summary>
        /// Written by GetUserInfoPage on every call and read back within that same call, so each
        /// call replaces the lists left by the one before.
        /// </summary>
        private List<OrgModel> OrgSource;
        private List<RoleInfoModel> RoleSource;
        #endregion

        #region 构造函数
        public WebCommService(WebCommServiceConfig config) : base(config)
        {
        }
        #endregion

        #region 服务启停
        /// <summary>
        /// 启动服务
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            // The tables are created before the RPC registration below, so a call that arrives as
            // soon as the service is registered already finds its handles set.
            V_Sys_F_UserMenu = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "V_Sys_F_UserMenu");
            Sys_WebMenuSrc = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "Sys_WebMenuSrc");
            V_User_D_UserInfo = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "V_User_D_UserInfo");
            V_Sys_F_UserRole = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "V_Sys_F_UserRole");
            Sys_User_RoleInfo = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "Sys_User_RoleInfo");
            Base_Org = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "Base_Org");
            Sys_Menu_Info = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "Sys_Menu_Info");
            V_Sys_F_MenuInfo = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "V_Sys_F_MenuInfo");
            V_Sys_F_RoleMenu = AppRuntime.RuntimeInfo.GlobalDB.CreateTable("ID", "V_Sys_F_RoleMenu");
            RpcService.GetInstance().Regiseter(this);
            return base.Start();
        }
        /// <summary>
        /// 停止服务
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            // Unregistering first stops new RPC calls from reaching the service before the base
            // class stops it.
            RpcService.GetInstance().UnRegister(this);
            return base.Stop();
        }
        #endregion

        public DateRange GetDateRange(int timeInterval)
        {
            // The int is cast straight to DateRangeInterval; C# does not check enum casts, so a
            // number with no named member passes through unchanged.
            return new DateRange(Schedual.Instance) { TimeInterval = (DateRangeInterval)timeInterval };
        }
        #region 应用信息
        public RpcResponse<object> GetAppInfo()
        {
            return new
            {
                ProductName = AppRuntime.RuntimeInfo.ProductName,
                ProductTitle = AppRuntime.SystemConfig.ProductTitle
            };
        }


        #endregion


        #region 图标库
        public RpcResponse<string> GetIcon(string iconName)
        {
            return IconHelper.GetIcon(iconName);
        }
        #endregion

        #region RoleBasedAccessControl    

        public RpcResponse<List<WebMenutItem>> GetUserMenu(string userId)
        {
            var menuList = new List<WebMenutItem>();
            // Keeps only rows for this user with AccessType_Int above 0 and MenuType_Int 1, sorted
            // by parent show order and then item order. A null userId is sent as an empty string,
            // so the query still runs.
            var MenuData = V_Sys_F_UserMenu.GetData(@"UserID_Str=@UserID AND AccessType_Int>0 AND MenuType_Int=1 order by ParentMenuShowOrder_Int,OrderOnly_Int",
                new Dictionary<string, object>() { { "@UserID", userId ?? string.Empty } });

            // Menu source rows, read only as a fallback icon lookup by ActionName for child items
            // that have no icon of their own.
            var menuSrc = Sys_WebMenuSrc.GetData<MenuInfoModel>();
            var allMenu = DataTableHelper.DtToList<MenuInfoModel>(MenuData);
            // A menu can appear once per granting role. Grouping by MenuID and taking the last row
            // after sorting by AccessType keeps the highest access. For example, rows with
            // AccessType 1 and 3 collapse to the row with 3. The groups keep the order in which
            // each MenuID first appears, so the SQL order survives.
            allMenu = allMenu.ToLookup(t => t.MenuID)
                .Select(t => t.OrderBy(p => p.AccessType)
                    .Last())
                .ToList();
            // Roots are rows with no ParentMenu; children are attached by matching ParentMenuName
            // against the root's MenuName, not by ID.
            var rootData = allMenu.Where(t => t.ParentMenu == null);
            foreach (var item in rootData)
            {
                var webMenutItem = new WebMenutItem() { Children = new List<WebMenutItem>() };
                var childItems = allMenu.Where(t => t.ParentMenuName == item.MenuName)
                    .ToList();
                // A root with no accessible children is left out of the result entirely.
                if (childItems.Count > 0)
                {
                    webMenutItem.Name = item.MenuName;
                    webMenutItem.Path = GetChineseMenuPath(item.UrlPath);
                    webMenutItem.WebMenuMeta = new WebMenuMeta()
                    {
                        Title = item.MenuName,
                        Icon = string.IsNullOrEmpty(item.MenuIcon) ? GroupSvg : IconHelper.GetIcon(item.MenuIcon),
                        Permission = new List<string>() { $"{(AccessTypes)item.AccessType}" }
                    };
                    // "#" marks the group as a container with no view of its own; only children
                    // get a real component.
                    webMenutItem.Component = "#";
                    foreach (var child in childItems)
                    {
                        // Icon fallback order: the row's own MenuIcon, then the icon of the menu
                        // source with the same ActionName, then "Material.TagOutline".
                        var menuIcon = child.MenuIcon;
                        if (string.IsNullOrEmpty(menuIcon))
                        {
                            menuIcon = menuSrc.FirstOrDefault(t => t.ActionName == child.ActionName)
                                ?.IconName;
                        }

                        if (string.IsNullOrEmpty(menuIcon))
                        {
                            menuIcon = "Material.TagOutline";
                        }

                        // A non-empty RoleParameter takes precedence; ActionParameter is parsed
                        // into Props only when RoleParameter is empty.
                        var pars = string.IsNullOrEmpty(child.RoleParameter) ? null :
                            JsonHelper.JsonDeserialize<JObject>(child.RoleParameter);
                        // The leading slash is trimmed so the child path is relative to its group.
                        // The component path is "views" plus ActionName with backslashes turned
                        // into slashes, e.g. "\Sys\User" becomes "views/Sys/User". Affix is set
                        // when the item cannot be closed.
                        webMenutItem.Children.Add(new WebMenutItem()
                        {
                            Name = child.MenuName,
                            Path = GetChineseMenuPath(child.UrlPath)
                                .TrimStart('/'),
                            Component = "views" + child.ActionName.Replace("\\","/"),
                            Props = pars ?? (string.IsNullOrEmpty(child.ActionParameter) ? null : JsonHelper.JsonDeserialize<JObject>(child.ActionParameter)),
                            WebMenuMeta = new WebMenuMeta()
                            {
                                Affix = !child.CanClose,
                                Title = child.MenuName,
                                AutoStart = child.AutoStart,
                                Icon = (string)GetIcon(menuIcon),
                                Permission = new List<string>() { $"{(AccessTypes)child.AccessType}" }
                            }
                        }

                            );

                    }

                    // Opening a group redirects to its first child. For example, group UrlPath
                    // "sys" gives Path "/sys", and a child "/user" gives "user", so Redirect is
                    // "/sys/user". First() cannot fail here because the count check above
                    // guarantees a child.
                    webMenutItem.Redirect = webMenutItem.Path + "/" + webMenutItem.Children.First()
                        .Path;
                    menuList.Add(webMenutItem);
                }
            }

            return menuList;
        }

        string GetChineseMenuPath(string menuPath)
        {
            if (menuPath?.StartsWith("/") == true || menuPath?.StartsWith("\\") == true)
            {
                return menuPath.Replace("\\","/");
            }

            return $"/{menuPath}";
        }

        public RpcResponse<CommonQueryPage> GetUserInfoPage()
        {
            var userQuery = new UserInfoDto();
            // Only enabled roles are offered as choices on the user page.
            RoleSource = Sys_User_RoleInfo.GetData<RoleInfoModel>(t => t.IsEnable == true);
            OrgSource = Base_Org.GetData<OrgModel>();
            // Org code maps to org name for the page's drop-down. ToDictionary throws if two
            // organisations share an OrgCode.
            userQuery.OrgSrc = OrgSource.ToDictionary(t => t.OrgCode, t => t.OrgName);
            userQuery.RoleSource = RoleSource.ToList();
            // The query model drives the page's filters, and the DTO, already carrying the org and
            // role sources, serves as the template for editing rows.
            var userQueryPage =
                CommonQueryPage.CreatePage<UserInfoQuery, UserInfoDto>(new UserInfoQuery(), userQuery);
            userQueryPage.PageConfig.PageTitle = "用户管理";
            userQueryPage.PageConfig.CanAddNew = true;
            userQueryPage.PageConfig.CanDelete = true;
            return userQueryPage;
        }

        public RpcResponse<QueryResult<UserInfoDto>> GetUserList(UserInfoQuery userInfoQuery)
        {
            userInfoQuery.SourceTable = V_User_D_UserInfo;
            // .Result blocks until the query finishes, so this RPC call returns synchronously.
            var userResult = userInfoQuery.GetQueryResult<UserInfoDto>()
                .Result;
            // All user-role rows are loaded at once and grouped by UserId. A user with no rows
            // gets an empty lookup group, so RoleList ends up empty rather than null.
            var userRoleList = V_Sys_F_UserRole.GetData<UserRoleModelInfo>()
                .ToLookup(t => t.UserId);
            foreach (var user in userResult.Datas)
            {
                user.RoleList = userRoleList[user.UserID].Where(t => t.IsEnable).Select(t => t.RoleID).ToList();
            }
            return userResult;
        }

        public RpcResponse<ExecuteResult> EditUserInfo(UserInfoDto userInfo)
        {
            // Error holds the model's validation message; an empty message means the model passed
            // validation.
            var error = userInfo.Error;
            if (string.IsNullOrEmpty(error))
            {
                // ID 0 marks a new record, which gets a fresh GUID as UserID before it is
                // inserted.
                if (userInfo.ID == 0)
                {
                    if (CheckUserExists(userInfo)) return UserExistsErr(userInfo);
                    userInfo.UserID = Guid.NewGuid().ToString();
                    var result = AppRuntime.RuntimeInfo.GlobalDB.Insert(userInfo);
                    // Role flags are saved after the user row, and their result is not included in
                    // the returned result.
                    UpdateUserRole(userInfo);
                    return result;
                }
                else
                {
                    if (CheckUserExists(userInfo)) return UserExistsErr(userInfo);
                    // Only OrgId and UserName are written on update; other columns keep their
                    // stored values.
                    var result = AppRuntime.RuntimeInfo.GlobalDB.Update(new List<UserInfoDto>() { userInfo },
                        t => new { t.OrgId, t.UserName });

                    UpdateUserRole(userInfo);
                    return result;
                }
            }

            return new ExecuteResult() { IsSucceed = false, ErrorMessage = error };
        }

        private RpcResponse<ExecuteResult> UserExistsErr(UserInfoDto userInfo)
        {
            return new RpcResponse<ExecuteResult>()
            {
                IsSucceed = false,
                Error = new Error() { Message = "用户名 " + userInfo.UserName + " 已经存在,用户名不能重复" },
                Data = new ExecuteResult() { AffectedRows = 0 }

            };
        }

        /// <summary>
        /// Matches another record with the same UserName. A new user has ID 0, so any existing
        /// match counts, while an edit does not collide with its own row.
        /// </summary>
        private bool CheckUserExists(UserInfoDto userInfo)
        {
            return V_User_D_UserInfo.Exist<UserInfoDto>(t => t.UserName == userInfo.UserName && t.ID != userInfo.ID);
        }

        /// <summary>
        /// Only switches IsEnable on role rows that already exist for the user: a role is enabled
        /// when its RoleID is in RoleList and disabled otherwise. No row is added for a role the
        /// user has no row for.
        /// </summary>
        private void UpdateUserRole(UserInfoDto userInfo)
        {
            var userRoleList = V_Sys_F_UserRole.GetData<UserRoleModelInfo>(t => t.UserId == userInfo.UserID);
            foreach (var item in userRoleList)
            {
                item.IsEnable = userInfo.RoleList.Exists(t => t == item.RoleID);
            }

            AppRuntime.RuntimeInfo.GlobalDB.Update(userRoleList, t => new { t.IsEnable });
        }

        public RpcResponse<bool> DeleteUserInfo(List<UserInfoDto> userInfos)
        {
            // Rows are matched by ID. The result is true when at least one row was deleted, so a
            // partial delete still reports true.
            return AppRuntime.RuntimeInfo.GlobalDB.BatchDelete(userInfos, t => new { t.ID }) > 0;
        }


        #region 组织机构
        public RpcResponse<CommonQueryPage> GetOrgQueryPage()
        {
            var orgQueryPage = CommonQueryPage.CreatePage<OrgQueryModel, OrgModel>();
            orgQueryPage.PageConfig.PageTitle = "组织管理";
            orgQueryPage.PageConfig.CanAddNew = true;
            orgQueryPage.PageConfig.CanDelete = true;
            return orgQueryPage;
        }

        public RpcResponse<QueryResult<OrgModel>> GetOrgList(OrgQueryModel orgQuery)
        {
            // Queries run directly against the organisation table, with no view in between.
            orgQuery.SourceTable = Base_Org;
            return orgQuery.GetQueryResult<OrgModel>()
                .Result;
        }

        public RpcResponse<ExecuteResult> EditOrg(OrgModel org)
        {
            var error = org.Error;
            if (string.IsNullOrEmpty(error))
            {
                if (org.ID == 0)
                {
                    return AppRuntime.RuntimeInfo.GlobalDB.Insert(org);
                }
                else
                {
                    // An edit writes only OrgName, so OrgCode stays as it was inserted.
                    return AppRuntime.RuntimeInfo.GlobalDB.Update(new List<OrgModel>() { org },
                        t => new { t.OrgName });
                }
            }

            return new ExecuteResult() { IsSucceed = false, ErrorMessage = error };
        }

        public RpcResponse<bool> DeleteOrg(List<OrgModel> orgs)
        {
            return AppRuntime.RuntimeInfo.GlobalDB.BatchDelete(orgs, t => new { t.ID }) > 0;
        }

        #endregion

        #region 菜单
        public RpcResponse<CommonQueryPage> GetMenuManageQueryPage()
        {
            var menuModel = new WebMenuDtoModel();

            // Parent choices are web menus that have no parent themselves, so the editor can only
            // build two levels, matching the tree GetUserMenu builds.
            var parentMenuList =
                V_Sys_F_MenuInfo.GetData<WebMenuDtoModel>(t => t.MenuType == MenuType.Web && t.ParentMenuId == null);
            var menuSrcList = Sys_WebMenuSrc.GetData<MenuSourceModel>();
            menuModel.MenuSource = menuSrcList;
            menuModel.ParentMenuSource = parentMenuList;
            var menuQueryPage =
                CommonQueryPage.CreatePage<MenuInfoQueryModel, WebMenuDtoModel>(new MenuInfoQueryModel(), menuModel);
            menuQueryPage.PageConfig.PageTitle = "菜单管理";
            menuQueryPage.PageConfig.CanAddNew = true;
            menuQueryPage.PageConfig.CanDelete = true;
            return menuQueryPage;
        }

        public RpcResponse<QueryResult<WebMenuDtoModel>> GetMenuList(MenuInfoQueryModel menuQuery)
        {
            menuQuery.SourceTable = V_Sys_F_MenuInfo;
            return menuQuery.GetQueryResult<WebMenuDtoModel>()
                .Result;
        }

        public RpcResponse<ExecuteResult> EditMenu(WebMenuDtoModel menu)
        {
            var error = menu.Error;
            if (string.IsNullOrEmpty(error))
            {
                if (menu.ID == 0)
                {
                    return AppRuntime.RuntimeInfo.GlobalDB.Insert(menu);
                }
                else
                {
                    // Only these six columns are written on update; MenuType and the other fields
                    // keep their stored values.
                    return AppRuntime.RuntimeInfo.GlobalDB.Update(new List<WebMenuDtoModel>() { menu },
                        t => new
                        {
                            t.MenuIcon,
                            t.MenuName,
                            t.ParentMenuId,
                            t.ShowOrder,
                            t.ActionName,
                            t.Parameter
                        });
                }
            }

            return new ExecuteResult() { IsSucceed = false, ErrorMessage = error };
        }

        public RpcResponse<bool> DeleteMenu(List<WebMenuDtoModel> menus)
        {
            return AppRuntime.RuntimeInfo.GlobalDB.BatchDelete(menus, t => new { t.ID }) > 0;
        }

        #endregion

        #region 角色
        public RpcResponse<CommonQueryPage> GetRoleQueryPage()
        {
            var roleModel = new RoleInfoModel();
            roleModel.OrgSrc = Base_Org.GetData<OrgModel>();
            var roleQueryPage = CommonQueryPage.CreatePage<RoleInfoQueryModel, RoleInfoModel>(new RoleInfoQueryModel()
            {
                OrgSrc = roleModel.OrgSrc.ToList()
            }, roleModel);
            roleQueryPage.PageConfig.PageTitle = "角色管理";
            roleQueryPage.PageConfig.CanAddNew = true;
            roleQueryPage.PageConfig.CanDelete = true;
            return roleQueryPage;
        }

        public RpcResponse<QueryResult<RoleInfoModel>> GetRoleList(RoleInfoQueryModel roleQuery)
        {
            roleQuery.SourceTable = Sys_User_RoleInfo;
            return roleQuery.GetQueryResult<RoleInfoModel>()
                .Result;
        }

        public RpcResponse<ExecuteResult> EditRole(RoleInfoModel role)
        {
            var error = role.Error;
            if (string.IsNullOrEmpty(error))
            {
                if (role.ID == 0)
                {
                    // New roles get a GUID RoleID, the key that the user-role and role-menu rows
                    // refer to.
                    role.RoleID = Guid.NewGuid().ToString();
                    return AppRuntime.RuntimeInfo.GlobalDB.Insert(role);
                }
                else
                {
                    // Updates write only OrgId, RoleName and RoleRemark, so RoleID never changes
                    // after insert.
                    return AppRuntime.RuntimeInfo.GlobalDB.Update(new List<RoleInfoModel>() { role },
                        t => new { t.OrgId, t.RoleName, t.RoleRemark });
                }
            }

            return new ExecuteResult() { IsSucceed = false, ErrorMessage = error };
        }

        public RpcResponse<bool> DeleteRole(List<RoleInfoModel> roles)
        {
            return AppRuntime.RuntimeInfo.GlobalDB.BatchDelete(roles, t => new { t.ID }) > 0;
        }
        #endregion

        #region 角色菜单
        public RpcResponse<ExecuteResult> UpdateRoleMenu(RoleMenuModel roleMenu)
        {
            // Only the access settings of a role-menu row are written; the role and menu it links
            // stay as stored.
            return AppRuntime.RuntimeInfo.GlobalDB.Update(new List<RoleMenuModel>() { roleMenu },
                t => new
                {
                    t.AccessType,
                    t.StartParameter,
                    t.AutoStart,
                    t.CanClose
                });
        }

        public RpcResponse<CommonQueryPage> GetRoleMenuSmartGrid()
        {
            // Uses RoleInfoQueryModel as the filter model and RoleMenuModel as the row model.
            return new RpcResponse<CommonQueryPage>()
            {
                Data = CommonQueryPage.CreatePage<RoleInfoQueryModel, RoleMenuModel>()
            };
        }

        public RpcResponse<QueryResult<RoleMenuModel>> GetRoleMenuList(string roleId)
        {
            // Restricts the role-menu view to the given RoleID; the query itself runs when
            // GetQueryResult is awaited below.
            var roleMenuListModel = new RoleMenuQueryModel()
            {
                RoleID = roleId,
                SourceTable = V_Sys_F_RoleMenu
            };
            return roleMenuListModel.GetQueryResult<RoleMenuModel>()
                .Result;
        }
        #endregion
        #endregion


    }
}
