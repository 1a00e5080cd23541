/*
 * Shows a menu list in an ItemsControl, grouped by parent menu name and narrowed by a filter
 * string that matches names directly or through their pinyin. ReloadMenu must run first: it binds
 * MenuSource to MenuItemsHost, takes the default collection view, adds the grouping and installs
 * DataFilter. Later filter-string changes only refresh that view, which reruns DataFilter on every
 * item. Clicks and double-clicks on list items both lead to ShowItem, but each handler acts only
 * when MenuTriggerModel matches its own gesture.
 */
using SCADA_DAQ.Plugin.Core.MenuManage;
using NPinyin;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SCADA_DAQ.Plugin.CoreUI.Menu
{
    public abstract class BaseFilterMenu : BaseUctMenu
    {
        /// <summary>
        /// 视图
        /// </summary>
        ICollectionView cv { get; set; }
        /// <summary>
        /// 菜单显示区
        /// </summary>
        public System.Windows.Controls.ItemsControl MenuItemsHost { get; set; }
        /// <summary>
        /// 菜单触发方式
        /// </summary>
        public MenuTriggerModel MenuTriggerModel { get; set; }
        /// <summary>
        /// 数据集筛选过滤器
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected bool DataFilter(object obj)
        {
            var item = obj as MenuInfoModel;
            // A null ParentMenuName always hides the item and an empty one always shows it.
            // Otherwise a case-sensitive substring match on the parent or menu name shows it.
            // Failing that, the menu name's pinyin with spaces removed, or its initials, is
            // lowercased and matched against the lowercased filter, so typing BJ or bj tests the
            // same text.
            if (item.ParentMenuName != null)
            {
                if (string.IsNullOrEmpty(item.ParentMenuName))
                {
                    return true;
                }

                if ((item.ParentMenuName ?? "").Contains(FilterString) || item.MenuName.Contains(FilterString))
                {
                    return true;
                }

                string pinyin = Pinyin.GetPinyin(item.MenuName).ToLower().Replace(" ", "");
                string initials = Pinyin.GetInitials(item.MenuName).ToLower();
                if (pinyin.Contains(FilterString.ToLower()) || initials.Contains(FilterString.ToLower()))
                {
                    return true;
                }
            }
            return false;

        }


        /// <summary>
        /// 菜单双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnListViewItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MenuTriggerModel == MenuTriggerModel.DoubleClick)
            {
                // The sender must be a ListBoxItem whose DataContext is a MenuInfoModel, or the
                // casts throw.
                System.Windows.Controls.ListBoxItem item = (System.Windows.Controls.ListBoxItem)sender;
                var menuInfo = (MenuInfoModel)item.DataContext;
                ShowItem(menuInfo);
            }
        }
        /// <summary>
        /// 菜单单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnListViewItemClick(object sender, RoutedEventArgs e)
        {
            if (MenuTriggerModel == MenuTriggerModel.Click)
            {
                System.Windows.Controls.ListBoxItem item = (System.Windows.Controls.ListBoxItem)sender;
                var menuInfo = (MenuInfoModel)item.DataContext;
                ShowItem(menuInfo);
            }

        }


        public override void ReloadMenu()
        {
            // MenuSource is read only after the base reload, so it reflects whatever the base call
            // leaves there.
            base.ReloadMenu();
            // MenuItemsHost must already be assigned, since it is dereferenced here without a
            // check.
            MenuItemsHost.ItemsSource = MenuSource;
            cv = CollectionViewSource.GetDefaultView(MenuItemsHost.ItemsSource);

            cv.GroupDescriptions.Add(new PropertyGroupDescription("ParentMenuName"));
            cv.Filter = DataFilter;
        }

        protected override void OnFilterStringPropertyChanged(string newString)
        {
            // Guards against a filter change arriving before ReloadMenu has created the view.
            if (MenuItemsHost?.ItemsSource != null)
            {
                cv.Refresh();
            }
        }
    }
}
