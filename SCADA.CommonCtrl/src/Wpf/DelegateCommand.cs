using SCADA.CommonLib;
using System;
using System.Windows.Input;

namespace SCADA.CommonCtrl.Wpf
{
    /// <summary>
    /// 委托命令, 附带按钮外观(图标、标题、种类、样式、显示方式)
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public DelegateCommand()
        {
        }

        public DelegateCommand(Action<object> executeAction)
        {
            ExecuteAction = executeAction;
        }

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecuteFunc)
        {
            ExecuteAction = executeAction;
            CanExecuteFunc = canExecuteFunc;
        }

        public DelegateCommand(Action executeAction, Func<bool> canExecuteFunc = null)
        {
            ExecuteAction = o => executeAction();
            if (canExecuteFunc != null)
            {
                CanExecuteFunc = o => canExecuteFunc();
            }
        }

        /// <summary>
        /// 可执行状态随 WPF 的命令重新查询而刷新
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public Action<object> ExecuteAction { get; set; }

        public Func<object, bool> CanExecuteFunc { get; set; }

        public object Icon { get; set; }

        public string Title { get; set; }

        public string ToolTip { get; set; }

        public ButtonKind ButtonKind { get; set; }

        public ControlStyle ButtonStyle { get; set; }

        public DisplayModel DisplayModel { get; set; }

        public bool CanExecute(object parameter)
        {
            return CanExecuteFunc == null || CanExecuteFunc(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteAction?.Invoke(parameter);
        }
    }
}
