namespace SCADA_DAQ.Plugin.Core.MenuManage
{
    /// <summary>
    /// 菜单类型. Stored in MenuType_Int: desktop menus are 0 and web menus 1 (the menu SQL reads
    /// MenuType_Int=0 for the desktop and MenuType_Int=1 for the web); the other names are the ones
    /// the screens use for the same two kinds.
    /// </summary>
    public enum MenuType
    {
        /// <summary>
        /// 桌面菜单
        /// </summary>
        PC = 0,
        Normal = PC,
        MainMenu = PC,

        /// <summary>
        /// Web菜单
        /// </summary>
        Web = 1,
        WebApiMenu = Web,
        RESTful = Web,
        Mobile = Web,
    }
}
