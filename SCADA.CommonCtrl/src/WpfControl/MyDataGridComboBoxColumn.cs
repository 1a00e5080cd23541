using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 下拉列: 进入编辑时直接展开下拉框, 一次点击即可选择
    /// </summary>
    public class MyDataGridComboBoxColumn : DataGridComboBoxColumn
    {
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var result = base.PrepareCellForEdit(editingElement, editingEventArgs);
            if (editingElement is ComboBox comboBox)
            {
                comboBox.IsDropDownOpen = true;
            }
            return result;
        }
    }
}
