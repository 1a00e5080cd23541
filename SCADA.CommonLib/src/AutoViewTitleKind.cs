/*
 * Title element kinds, Auto first, for an auto-built view.
 */
namespace SCADA.CommonLib
{
    public enum AutoViewTitleKind
    {
        Auto,
        Label,
        CheckBox,
        RadioButton,
    }
}
