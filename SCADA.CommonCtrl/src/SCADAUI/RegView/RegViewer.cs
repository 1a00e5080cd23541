using SCADA.CommonCtrl.WpfHelper;
using SCADA.Drive;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SCADA.CommonCtrl.SCADAUI.RegView
{
    /// <summary>
    /// 只读寄存器查看: 显示 RegInfo 的读数(Reading); 位寄存器按 RegStyleModel 显示 True/False 或 闭合/断开,
    /// 1 时用 ActiveStyle 的颜色, 0 时用 UnActiveStyle 的颜色
    /// </summary>
    public class ReadOnlyRegViewer : ContentControl
    {
        public static readonly DependencyProperty RegInfoProperty = DependencyProperty.Register(nameof(RegInfo),
            typeof(RegInfo), typeof(ReadOnlyRegViewer), new PropertyMetadata(null, OnRegInfoChanged));

        public static readonly DependencyProperty RegStyleModelProperty = DependencyProperty.Register(nameof(RegStyleModel),
            typeof(RegStyleModel), typeof(ReadOnlyRegViewer), new PropertyMetadata(null, (d, e) => ((ReadOnlyRegViewer)d).UpdateValue()));

        protected readonly TextBlock ValueText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2), FontSize = 16 };

        public ReadOnlyRegViewer()
        {
            Content = ValueText;
        }

        public RegInfo RegInfo
        {
            get { return (RegInfo)GetValue(RegInfoProperty); }
            set { SetValue(RegInfoProperty, value); }
        }

        public RegStyleModel RegStyleModel
        {
            get { return (RegStyleModel)GetValue(RegStyleModelProperty); }
            set { SetValue(RegStyleModelProperty, value); }
        }

        private static void OnRegInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (ReadOnlyRegViewer)d;
            if (e.OldValue is RegInfo oldReg)
            {
                oldReg.PropertyChanged -= viewer.Reg_PropertyChanged;
            }
            if (e.NewValue is RegInfo newReg)
            {
                newReg.PropertyChanged += viewer.Reg_PropertyChanged;
            }
            viewer.UpdateValue();
        }

        private void Reg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RegInfo.Reading))
            {
                Dispatcher.BeginInvoke(new Action(UpdateValue));
            }
        }

        /// <summary>
        /// 位寄存器(读数为 True/False 或 1/0)的当前值, 其它寄存器为 null
        /// </summary>
        protected bool? BoolValue
        {
            get
            {
                var reading = RegInfo?.Reading;
                if (bool.TryParse(reading, out var b)) return b;
                return RegInfo?.Comment?.ViewType == RegViewType.Boolean
                    ? reading == "1" ? true : reading == "0" ? (bool?)false : null
                    : null;
            }
        }

        protected virtual void UpdateValue()
        {
            var style = RegStyleModel;
            var boolValue = BoolValue;
            if (boolValue == null)
            {
                ValueText.Text = RegInfo?.Reading;
                ValueText.ClearValue(TextBlock.ForegroundProperty);
                return;
            }
            ValueText.Text = style?.BoolRegUIMode == BoolRegUIMode.CloseOpen ? (boolValue.Value ? "闭合" : "断开") : boolValue.Value.ToString();
            var brush = NormalIcon.StyleBrush(boolValue.Value ? style?.ActiveStyle : style?.UnActiveStyle);
            if (brush != null)
            {
                ValueText.Foreground = brush;
            }
            else
            {
                ValueText.ClearValue(TextBlock.ForegroundProperty);
            }
        }
    }

    /// <summary>
    /// 可写寄存器查看: 读数之外, 位寄存器有 "切换" 按钮(取反), 其它寄存器有输入框与 "写入" 按钮(RegInfo.WriteReg)
    /// </summary>
    public class RegViewer : ReadOnlyRegViewer
    {
        private readonly TextBox input = new TextBox { MinWidth = 60, Margin = new Thickness(2), VerticalContentAlignment = VerticalAlignment.Center };
        private readonly Button write = new Button { Content = "写入", Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };

        public RegViewer()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(write, Dock.Right);
            DockPanel.SetDock(ValueText, Dock.Left);
            Content = null;
            panel.Children.Add(ValueText);
            panel.Children.Add(write);
            panel.Children.Add(input);
            Content = panel;
            write.Click += Write_Click;
        }

        protected override void UpdateValue()
        {
            base.UpdateValue();
            bool isBool = BoolValue != null;
            write.Content = isBool ? "切换" : "写入";
            input.Visibility = isBool ? Visibility.Collapsed : Visibility.Visible;
            write.IsEnabled = RegInfo != null;
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            var reg = RegInfo;
            if (reg == null)
            {
                return;
            }
            bool ok;
            try
            {
                ok = BoolValue != null ? reg.Reverse() : reg.WriteReg(input.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, reg.RegName, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (!ok)
            {
                MessageBox.Show(Window.GetWindow(this), "写入失败", reg.RegName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
