/*
 * Contract for the main window's page host. It adds BaseUctFrm pages, selects them by path, closes
 * them, steps between them, returns the current page and sets a page's access type. It also
 * exposes the expansion state of the menu and message panels.
 */
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.CoreUI
{
    public interface IBaseWindowGrid
    {
        bool MenuIsExpanded { get; set; }
        bool MsgIsExpanded { get; set; }
        void AddChildWindow(BaseUctFrm uct,bool canClose = true);
        bool SelectItem(string path);
        bool CloseAll(bool isMainWindowClosed = true);
        bool CloseChild(BaseUctFrm uct);
        void SelectPrePage();
        void SelectNexPage();
        object GetCurrentPage();
        void CloseCurrentPage();
        void SetChildAccesstype(string path, AccessTypes accessType);
    }
    
}
