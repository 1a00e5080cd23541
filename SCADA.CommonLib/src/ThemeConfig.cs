/*
 * Holds theme, font and language settings as an observable object, with the same change-only
 * setters as the other configuration classes. Each getter returns a fallback while its backing
 * field is empty or not positive, so readers and XmlSerializer never see an empty value. The
 * XmlIgnore source lists supply the options the editor offers and must be filled at run time.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using SCADA.CommonLib.Helper;

namespace SCADA.CommonLib
{
    public class ThemeConfig : ObservableObject
    {
        private string _ThemeName;
        private string _ThemeColors;
        private string _FontName = "Microsoft YaHei UI";
        private double _FontSize = 14;
        private int _FontWeight;
        private string _Language;

        /// <summary>
        /// Returns "Light" while the field is null or empty. The setter compares against the raw
        /// field, so assigning "Light" to an unset field still stores it and notifies.
        /// </summary>
        [AutoViewProperty("主题名称", Icon = "Brightness6", OptionItemsSource = "ThemeNameSrc", StringType = StringType.IsLimited, LanguageSourceKey = "SysCfg_ThemeName")]
        public string ThemeName
        {
            get => !string.IsNullOrEmpty(_ThemeName) ? _ThemeName : "Light";
            set
            {
                if (value != _ThemeName)
                {
                    _ThemeName = value;
                    OnPropertyChanged("ThemeName");
                }
            }
        }

        /// <summary>
        /// Not persisted; OptionItemsSource on ThemeName points here for its choices.
        /// </summary>
        [XmlIgnore]
        public List<string> ThemeNameSrc { get; set; }

        [AutoViewProperty("主题颜色", StringType = StringType.IsLimited, OptionItemsSource = "ThemeColorSrc",
            Icon = "Material.Palette", LanguageSourceKey = "SysCfg_ThemeColor")]
        public string ThemeColors
        {
            // Returns "Blue" while the field is null or empty.
            get => !string.IsNullOrEmpty(_ThemeColors) ? _ThemeColors : "Blue";
            set
            {
                if (value != _ThemeColors)
                {
                    _ThemeColors = value;
                    OnPropertyChanged("ThemeColors");
                }
            }
        }

        [XmlIgnore]
        public List<string> ThemeColorSrc { get; set; }

        /// <summary>
        /// DisplayMemberPath Key and SelectedValuePath Value mean each option shows its dictionary
        /// key, while FontName stores the matching value.
        /// </summary>
        [AutoViewProperty("字体名称", StringType = StringType.IsLimited, DisplayMemberPath = "Key", SelectedValuePath = "Value", OptionItemsSource = "FontNameSrc",Icon = "Material.FormatSize", LanguageSourceKey = "SysCfg_FontFamily")]
        public string FontName
        {
            get => !string.IsNullOrEmpty(_FontName) ? _FontName : "Microsoft YaHei UI";
            set
            {
                if (value != _FontName)
                {
                    _FontName = value;
                    OnPropertyChanged("FontName");
                }
            }
        }

        [XmlIgnore]
        public Dictionary<string, string> FontNameSrc { get; set; }

        [AutoViewProperty("字体大小", StringType = StringType.IsLimited, DisplayMemberPath = "Key", SelectedValuePath = "Value", OptionItemsSource = "FontSizeSrc", Icon = "RemixIcon.FontSize",LanguageSourceKey = "SysCfg_FontSize")]
        public double FontSize
        {
            // Zero or a negative value falls back to 14.
            get => _FontSize > 0 ? _FontSize : 14;
            set
            {
                if (value != _FontSize)
                {
                    _FontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        [XmlIgnore]
        public Dictionary<double, double> FontSizeSrc { get; set; }

        [AutoViewProperty("字体加粗", StringType = StringType.IsLimited, DisplayMemberPath = "Key", SelectedValuePath = "Value", OptionItemsSource = "FontWeightSrc", Icon = "RemixIcon.Bold",LanguageSourceKey = "SysCfg_FontWeight")]
        public int FontWeight
        {
            // Zero or a negative value falls back to 400, the OpenType normal weight.
            get => _FontWeight > 0 ? _FontWeight : 400;
            set
            {
                if (value != _FontWeight)
                {
                    _FontWeight = value;
                    OnPropertyChanged("FontWeight");
                }
            }
        }

        [XmlIgnore]
        public Dictionary<string, int> FontWeightSrc { get; set; }

        [AutoViewProperty("语言", DisplayMemberPath = "Key", SelectedValuePath = "Value", StringType = StringType.IsLimited, OptionItemsSource = "LanguageSrc", Icon = "Material.Earth",LanguageSourceKey = "SysCfg_Language")]
        public string Language
        {
            // Returns "zh-cn" while the field is null or empty.
            get => !string.IsNullOrEmpty(_Language) ? _Language : "zh-cn";
            set
            {
                if (value != _Language)
                {
                    _Language = value;
                    OnPropertyChanged("Language");
                }
            }
        }

        /// <summary>
        /// Not persisted. It is keyed by the shown name, and its values are what Language stores.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> LanguageSrc { get; set; }
    }

}
