using SCADA.CommonLib.Data.DIL;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 带查询模型与数据实体的界面: 工具栏"新增"创建 NewItem 并触发 OnNewItemCreated, ImportFile 把 Excel 行写入 DAL
    /// </summary>
    public class BaseUctFrm<TQuery, TModel> : BaseUctFrm<TQuery> where TQuery : new() where TModel : new()
    {
        public BaseUctFrm()
        {
            OnAdd = o =>
            {
                NewItem = new TModel();
                var args = new CancelEventArgs();
                OnNewItemCreated?.Invoke(this, args);
                if (args.Cancel)
                {
                    NewItem = default(TModel);
                }
            };
        }

        /// <summary>
        /// 新增时创建的实体; 处理程序可设 Cancel 放弃
        /// </summary>
        public event CancelEventHandler OnNewItemCreated;

        public IDB DAL { get; set; }

        public TModel NewItem { get; set; }

        /// <summary>
        /// 导入 Excel 文件的指定工作表(表头对应实体列), 写入 DAL 后重新查询
        /// </summary>
        public async Task ImportFile(string path, string sheetName)
        {
            AnimationConfig.MsgContent = "正在导入,请稍后";
            AnimationConfig.Show();
            try
            {
                List<TModel> list = await Task.Run(() => ExcelHelper.GetImportData<TModel>(path, sheetName));
                if (list?.Count > 0)
                {
                    var res = await Task.Run(() => DAL.Insert<TModel>(list));
                    if (!res)
                    {
                        MessageBox.Show(Window.GetWindow(this) ?? Application.Current.MainWindow, $"{res.ErrorMessage}", Title);
                    }
                }
                await Query();
            }
            finally
            {
                AnimationConfig.Hide();
            }
        }
    }
}
