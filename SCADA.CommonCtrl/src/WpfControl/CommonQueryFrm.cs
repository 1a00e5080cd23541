using SCADA.CommonLib.CommonModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 通用查询界面: 上方 QueryModel 的查询条件(QueryFrm), 下方结果表格 MainDataGrid, 右侧可放 Child;
    /// 工具栏"新增"以 AutoView 编辑 NewItem, 确定后写入 DAL 并重新查询
    /// </summary>
    public class CommonQueryFrm<TQuery, TModel> : BaseUctFrm<TQuery, TModel> where TQuery : BaseQuery, new() where TModel : new()
    {
        private readonly ContentControl childHost = new ContentControl();
        private bool canAddNewItem = true;

        public CommonQueryFrm()
        {
            MainDataGrid = new SmartGrid { IsReadOnly = true };
            MainDataGrid.CurrentItemChanged += OnCurrentItemChanged;
            FrmQuery = new QueryFrm { ResultGrid = MainDataGrid };
            var body = new DockPanel();
            DockPanel.SetDock(childHost, Dock.Right);
            body.Children.Add(childHost);
            body.Children.Add(MainDataGrid);
            var root = new DockPanel();
            DockPanel.SetDock(FrmQuery, Dock.Top);
            root.Children.Add(FrmQuery);
            root.Children.Add(body);
            Content = root;
            OnNewItemCreated += (s, e) =>
            {
                var view = new AutoView(NewItem);
                ShowChildWindow(view, "新增", () =>
                {
                    var res = DAL.Insert(NewItem);
                    if (!res)
                    {
                        MessageBox.Show(Window.GetWindow(this) ?? Application.Current.MainWindow, $"{res.ErrorMessage}", Title);
                        return false;
                    }
                    Dispatcher.InvokeAsync(RunQuery);
                    return true;
                });
            };
            Loaded += (s, e) => FrmQuery.QueryModel = QueryModel;
        }

        /// <summary>
        /// 结果表格
        /// </summary>
        public SmartGrid MainDataGrid { get; }

        protected QueryFrm FrmQuery { get; }

        /// <summary>
        /// 表格右侧的附加内容
        /// </summary>
        public object Child
        {
            get { return childHost.Content; }
            set { childHost.Content = value; }
        }

        /// <summary>
        /// 是否显示工具栏"新增"
        /// </summary>
        public bool CanAddNewItem
        {
            get { return canAddNewItem; }
            set
            {
                canAddNewItem = value;
                UpdateAddButton();
            }
        }

        protected override bool CanShowAdd => CanAddNewItem && base.CanShowAdd;

        /// <summary>
        /// 表格当前行改变
        /// </summary>
        protected virtual void OnCurrentItemChanged(object sender, DataGridCurrentItemChanged e)
        {
        }

        /// <summary>
        /// 按 QueryModel 的条件查询, 结果显示在 MainDataGrid
        /// </summary>
        protected override async Task Query()
        {
            var result = await QueryModel.Query().ConfigureAwait(false);
            if (!result.IsSucceed)
            {
                throw new InvalidOperationException($"{result.ErrorMessage}");
            }
            // 结果排到界面线程显示, 不等它: 界面线程同步等待本查询时(如新增/删除后的刷新)也不会卡死
            _ = Dispatcher.InvokeAsync(() =>
            {
                MainDataGrid.SourceTable = QueryModel.SourceTable;
                MainDataGrid.DataSource = result.ReturnValue;
            });
        }
    }
}
