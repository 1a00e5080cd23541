/*
 * Converts a device brand display string into a pack URI for a logo image built into the plugin
 * assembly, so a WPF binding can show the logo. The converter works in one direction only.
 */
namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BrandToImage : IValueConverter
    {
        /// <summary>
        /// Each comparison uses the value's interpolated string form, so a null value becomes an
        /// empty string and matches no branch. The match is exact and case-sensitive, with no
        /// trimming, so the text must equal the listed brand string character for character,
        /// full-width parentheses included. The branches are tested in order and the first match
        /// returns.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ($"{value}" == "三菱电机(Mitsubishi)")
            {
                // A pack URI of the form application:,,,/Assembly;component/path resolves to a
                // resource compiled into the named assembly, here under its BrandLogo folder.
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/三菱电机.png");
            }
            else if ($"{value}" == "西门子(Siemens)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/西门子.png");
            }
            else if ($"{value}" == "欧姆龙(Omron)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/欧姆龙.png");
            }
            else if ($"{value}" == "基恩士(Keyence)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/基恩士.png");
            }
            else if ($"{value}" == "松下(Panasonic)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/松下.png");
            }
            else if ($"{value}" == "安川电机(Yaskawa)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/安川.png");
            }
            else if ($"{value}" == "西门子(Siemens)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/西门子.png");
            }
            else if ($"{value}" == "和泉(IDEC)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/IDEC.png");
            }
            else if ($"{value}" == "台达(Delta)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/台达.png");
            }
            else if ($"{value}" == "信捷(XINJIE)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/信捷.png");
            }
            else if ($"{value}" == "汇川(Inovance)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/汇川.png");
            }
            else if ($"{value}" == "永宏(FATEK)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/永宏.png");
            }
            else if ($"{value}" == "光洋(Koyo)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/光洋.png");
            }
            else if ($"{value}" == "阿特拉斯(Atlas)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/阿特拉斯.png");
            }
            else if ($"{value}" == "罗克韦尔(AllenBradley)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/罗克韦尔.png");
            }
            else if ($"{value}" == "OPC")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/OPC.png");
            }
            else if ($"{value}" == "ABB")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/ABB.png");
            }
            else if ($"{value}" == "库卡(Kawasaki)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/川崎.png");
            }
            else if ($"{value}" == "库卡(Kuka)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/库卡.png");
            }
            else if ($"{value}" == "扫码枪(BarcodeScanner)")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/扫码枪.png");
            }
            else if ($"{value}" == "国家电网")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/国家电网.png");
            }
            else if ($"{value}" == "Others")
            {
                return new Uri("pack://application:,,,/SCADA_DAQ.Plugin.MachineUI;component/BrandLogo/Others.png");
            }
            // Any brand string not listed yields null, and the bound image then has no source.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Calling ConvertBack always throws, so only one-way bindings can use this converter.
            throw new NotImplementedException();
        }
    }
}
