using Quartz;
using SCADA.CommonLib.Helper;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfWindow
{
    /// <summary>
    /// Cron 表达式编辑: 常用计划、按 秒 分 时 日 月 周 年 分段编辑或直接编辑整个表达式,
    /// 下方列出接下来 5 次执行时间; 表达式无效时 Error 给出原因
    /// </summary>
    public class CronConfigView : UserControl, IDataErrorInfo
    {
        private static readonly string[] PartNames = { "秒", "分", "时", "日", "月", "周", "年" };
        private static readonly (string Name, string Cron)[] Presets =
        {
            ("每秒", "* * * * * ?"),
            ("每分钟", "0 * * * * ?"),
            ("每小时", "0 0 * * * ?"),
            ("每天 0 点", "0 0 0 * * ?"),
            ("每周一 0 点", "0 0 0 ? * MON"),
            ("每月 1 日 0 点", "0 0 0 1 * ?"),
        };

        private readonly TextBox[] parts = new TextBox[PartNames.Length];
        private readonly TextBox fullText = new TextBox { Margin = new Thickness(2), FontSize = 16 };
        private readonly TextBlock errorText = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, Margin = new Thickness(2) };
        private readonly ListBox nextTimes = new ListBox { Margin = new Thickness(2) };
        private bool syncing;

        public CronConfigView()
        {
            var presets = new ComboBox { Margin = new Thickness(2), DisplayMemberPath = "Item1", ItemsSource = Presets.Select(t => Tuple.Create(t.Name, t.Cron)).ToList() };
            presets.SelectionChanged += (s, e) =>
            {
                if (presets.SelectedItem is Tuple<string, string> preset) SetCronStr(preset.Item2);
            };
            var partGrid = new Grid();
            for (int i = 0; i < PartNames.Length; i++)
            {
                partGrid.ColumnDefinitions.Add(new ColumnDefinition());
                var label = new TextBlock { Text = PartNames[i], HorizontalAlignment = HorizontalAlignment.Center };
                parts[i] = new TextBox { Margin = new Thickness(2) };
                parts[i].TextChanged += (s, e) => OnPartChanged();
                Grid.SetColumn(label, i);
                Grid.SetColumn(parts[i], i);
                Grid.SetRow(parts[i], 1);
                partGrid.Children.Add(label);
                partGrid.Children.Add(parts[i]);
            }
            partGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            partGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            fullText.TextChanged += (s, e) => OnFullTextChanged();

            var root = new DockPanel { Margin = new Thickness(4) };
            foreach (var top in new FrameworkElement[] { Labeled("常用", presets), Labeled("分段", partGrid), Labeled("表达式", fullText), errorText, new TextBlock { Text = "接下来 5 次执行时间", Margin = new Thickness(2) } })
            {
                DockPanel.SetDock(top, Dock.Top);
                root.Children.Add(top);
            }
            root.Children.Add(nextTimes);
            Content = root;
            SetCronStr("0 0 0 * * ?");
        }

        private static FrameworkElement Labeled(string title, FrameworkElement element)
        {
            var panel = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var label = new TextBlock { Text = title, Width = 60, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(label, Dock.Left);
            panel.Children.Add(label);
            panel.Children.Add(element);
            return panel;
        }

        /// <summary>
        /// 当前的表达式
        /// </summary>
        public string CronStr => fullText.Text.Trim();

        /// <summary>
        /// 载入要编辑的表达式
        /// </summary>
        public void SetCronStr(string cron)
        {
            fullText.Text = string.IsNullOrWhiteSpace(cron) ? "0 0 0 * * ?" : cron.Trim();
        }

        private void OnPartChanged()
        {
            if (syncing) return;
            syncing = true;
            fullText.Text = string.Join(" ", parts.Select(t => t.Text.Trim()).Where(t => t.Length > 0));
            syncing = false;
            Refresh();
        }

        private void OnFullTextChanged()
        {
            if (!syncing)
            {
                syncing = true;
                var split = CronStr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i].Text = i < split.Length ? split[i] : "";
                }
                syncing = false;
            }
            Refresh();
        }

        private void Refresh()
        {
            nextTimes.Items.Clear();
            errorText.Text = Error;
            if (errorText.Text.Length == 0)
            {
                foreach (var time in QuartzHelper.GetNextExcuteTime(CronStr, 5))
                {
                    nextTimes.Items.Add(time.ToString("yyyy/MM/dd dddd HH:mm:ss"));
                }
            }
        }

        public string Error
        {
            get
            {
                try
                {
                    CronExpression.ValidateExpression(CronStr);
                    return "";
                }
                catch (Exception ex)
                {
                    return "表达式无效: " + ex.Message;
                }
            }
        }

        public string this[string columnName] => columnName == nameof(CronStr) ? Error : "";
    }
}
