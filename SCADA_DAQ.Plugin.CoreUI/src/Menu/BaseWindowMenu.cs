/*
 * Declares whether a menu item opens on a click or a double click. It also defines the menu
 * contract: open state, current user id, window path, reloading, and listing every MenuInfoModel
 * entry.
 */
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using System.Collections.Generic;
using System.Windows;
using SCADA_DAQ.Plugin.Core.MenuManage;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    public enum MenuTriggerModel
    {
        DoubleClick,
        Click
    }
}

namespace SCADA_DAQ.Plugin.CoreUI
{
    public interface IBaseWindowMenu
    {
        bool MenuOpen { get; set; }
        string UserId { get; set; }
        void SetWindowPath(string WindowPath);
        void ReloadMenu();
        IEnumerable<MenuInfoModel> GetAllMenu();
    }

}
