using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib.CommonModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 查询面板: 上方是 QueryModel 的查询条件(AutoView)和 "查询" 按钮, 下方是结果表格.
    /// 结果表格在第一次查询之后才显示; ResultGrid 指向别的 SmartGrid 时结果显示在那里.
    /// 在 BaseUctFrm 中时, "查询" 按钮执行该界面的查询(与工具栏相同), 界面的默认查询由本面板执行.
    /// </summary>
    public class QueryFrm : UserControl
    {
        private readonly ContentControl conditions = new ContentControl();
        private readonly SmartGrid innerGrid = new SmartGrid { IsReadOnly = true, Visibility = Visibility.Collapsed };

        public QueryFrm()
        {
            var queryButton = new Button { Content = "查询", MinWidth = 80, Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Bottom };
            queryButton.Click += async (s, e) =>
            {
                if (Host == null)
                {
                    OnQueryTriggered();
                }
                else
                {
                    await Host.RunQuery();
                }
            };
            var header = new DockPanel();
            DockPanel.SetDock(queryButton, Dock.Right);
            header.Children.Add(queryButton);
            header.Children.Add(conditions);
            var root = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(innerGrid);
            Content = root;
            ResultGrid = innerGrid;
        }

        public static readonly DependencyProperty QueryModelProperty =
            DependencyProperty.Register("QueryModel", typeof(BaseQuery), typeof(QueryFrm), new PropertyMetadata(null, OnQueryModelChanged));

        public BaseQuery QueryModel
        {
            get => (BaseQuery)GetValue(QueryModelProperty);
            set => SetValue(QueryModelProperty, value);
        }

        /// <summary>
        /// 显示查询结果的表格, 默认是面板自己的表格
        /// </summary>
        public SmartGrid ResultGrid { get; set; }

        /// <summary>
        /// 所在的界面(设置 QueryModel 时查找)
        /// </summary>
        private BaseUctFrm Host { get; set; }

        private static void OnQueryModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var frm = (QueryFrm)d;
            frm.conditions.Content = e.NewValue == null ? null : new AutoView(e.NewValue, 4);
            frm.Host = frm.GetParentObject<BaseUctFrm>();
            if (frm.Host != null)
            {
                frm.Host.QueryPanel = frm;
            }
        }

        /// <summary>
        /// 按当前条件查询, 结果填入 ResultGrid
        /// </summary>
        public async void OnQueryTriggered()
        {
            await QueryAsync();
        }

        internal async Task QueryAsync()
        {
            var model = QueryModel;
            if (model == null)
            {
                return;
            }
            try
            {
                var result = await model.Query();
                if (!result.IsSucceed)
                {
                    MessageBox.Show($"{result.ErrorMessage}", "查询", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                ResultGrid.SourceTable = model.SourceTable;
                ResultGrid.DataSource = result.ReturnValue;
                ResultGrid.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "查询", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // 查询结束后撤下所在界面的加载遮罩
                Host?.AnimationConfig.Hide();
            }
        }
    }
}
