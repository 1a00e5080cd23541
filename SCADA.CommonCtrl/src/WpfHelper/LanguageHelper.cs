using SCADA.Interfaces;
using System.Windows;

namespace SCADA.CommonCtrl.WpfHelper
{
    /// <summary>
    /// 界面文字翻译: 按键(见 SCADA_DAQ.Language.LanguageKeys)在应用程序资源(程序合并的语言资源字典)中查找字符串,
    /// 找不到时返回键本身
    /// </summary>
    public class LanguageHelper : ILanguage
    {
        public static LanguageHelper Instance { get; } = new LanguageHelper();

        public string GetStringByKey(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
