using SCADA.CommonLib;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 数据库资源管理: 左边是资源列表(添加、删除), 右边编辑选中的资源, 每次修改立即写回集合中的配置
    /// </summary>
    public class UctDatabaseResourceManage : UserControl
    {
        private readonly ObservableCollection<DataBaseConfig> resources;
        private readonly ListBox list = new ListBox { MinWidth = 200, Margin = new Thickness(2) };
        private readonly ContentControl editor = new ContentControl { MinWidth = 360, Margin = new Thickness(2) };

        public UctDatabaseResourceManage(ObservableCollection<DataBaseConfig> resources)
        {
            this.resources = resources;
            list.ItemsSource = resources;
            list.SelectionChanged += (s, e) => ShowEditor(list.SelectedItem as DataBaseConfig);

            var add = new Button { Content = "添加", MinWidth = 60, Margin = new Thickness(2) };
            add.Click += (s, e) =>
            {
                int index = resources.Count + 1;
                while (resources.Any(t => t.ResourceName == "数据库" + index)) index++;
                var config = new DataBaseConfig { ResourceName = "数据库" + index, DBType = DatabaseType.Sqlite, FilePath = $"Data/db{index}.db" };
                resources.Add(config);
                CurrentConfig = config;
            };
            var remove = new Button { Content = "删除", MinWidth = 60, Margin = new Thickness(2) };
            remove.Click += (s, e) =>
            {
                if (CurrentConfig != null && MessageBox.Show($"删除数据库资源 {CurrentConfig.ResourceName}?", "删除", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    resources.Remove(CurrentConfig);
                    CurrentConfig = resources.FirstOrDefault();
                }
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(add);
            buttons.Children.Add(remove);
            var left = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            left.Children.Add(buttons);
            left.Children.Add(list);
            var root = new DockPanel { MinHeight = 320 };
            DockPanel.SetDock(left, Dock.Left);
            root.Children.Add(left);
            root.Children.Add(editor);
            Content = root;
        }

        /// <summary>
        /// 正在编辑的资源
        /// </summary>
        public DataBaseConfig CurrentConfig
        {
            get => list.SelectedItem as DataBaseConfig;
            set => list.SelectedItem = value;
        }

        private void ShowEditor(DataBaseConfig config)
        {
            if (config == null)
            {
                editor.Content = null;
                return;
            }
            var model = new DataBaseConfigViewModel(config);
            model.PropertyChanged += (s, e) =>
            {
                model.Save();
                list.Items.Refresh();
            };
            editor.Content = new AutoView(model);
        }
    }
}
