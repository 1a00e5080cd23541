using ICSharpCode.AvalonEdit;
using System.Windows;
using System.Windows.Media;

namespace SCADA.CommonCtrl.Editor
{
    /// <summary>
    /// JSON 文本编辑器: 等宽字体、不折行的 TextEditor
    /// </summary>
    public class JsonEditor : TextEditor
    {
        public JsonEditor()
        {
            FontFamily = new FontFamily("Consolas, Courier New");
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }
    }
}
