/*
 * Chooses how a register row is drawn: registers in a bit area, or whose comment view type is
 * 功能使能, get the BitRegTemplate resource; all others get WordRegTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace SCADA_DAQ.Plugin.MachineUI.TemplateSelector
{
    public class RegTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            ExTool.Uct.RegViewInfo regViewInfo = item as ExTool.Uct.RegViewInfo;
            DataTemplate template = null;

            // Null is returned when the item is not a RegViewInfo or the container is not a
            // FrameworkElement, because FindResource needs an element to search from. A null
            // RegArea or Comment makes its test false.
            if (regViewInfo != null && element != null)
            {
                if (regViewInfo.RegInfo.RegArea?.RegDataType == SCADA.RegDataType.Bit
                || regViewInfo.RegInfo.Comment?.ViewType == SCADA.Drive.RegViewType.功能使能)
                    template = element.FindResource("BitRegTemplate") as DataTemplate;
                else
                    template = element.FindResource("WordRegTemplate") as DataTemplate;
            }

            return template;
        }
    }
}
