/*
 * Element kinds, Auto first and None last, for an auto-built view.
 */
namespace SCADA.CommonLib
{
    public enum AutoViewElementKind
    {
        Auto,
        TextBox,
        TextBlock,
        Combobox,
        CheckBox,
        CheckComboBox,
        CheckListBox,
        None
    }
}
