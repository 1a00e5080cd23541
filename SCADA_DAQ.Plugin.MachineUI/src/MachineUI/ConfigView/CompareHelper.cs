using SCADA.CommonCtrl.WpfWindow;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    /// <summary>
    /// 配置文件比较: 按 (标题, 文件) 成对给出, 并排显示各文件内容; 与第一个文件不同的行在标题中计数并以红色标出
    /// </summary>
    public static class CompareHelper
    {
        public static void CompareFile(params string[] titleAndFiles)
        {
            var grid = new Grid();
            string[] first = null;
            for (int i = 0; i + 1 < titleAndFiles.Length; i += 2)
            {
                var lines = File.Exists(titleAndFiles[i + 1]) ? File.ReadAllLines(titleAndFiles[i + 1]) : new string[0];
                first = first ?? lines;
                var list = new ListBox { FontFamily = new FontFamily("Consolas") };
                int diff = 0;
                for (int n = 0; n < lines.Length; n++)
                {
                    bool same = n < first.Length && first[n] == lines[n];
                    diff += same ? 0 : 1;
                    list.Items.Add(new TextBlock { Text = lines[n], Foreground = same ? Brushes.Black : Brushes.Red });
                }
                diff += System.Math.Max(0, first.Length - lines.Length);
                var column = new DockPanel();
                var title = new TextBlock { Text = $"{titleAndFiles[i]} ({titleAndFiles[i + 1]}) 不同行: {diff}", Margin = new Thickness(4) };
                DockPanel.SetDock(title, Dock.Top);
                column.Children.Add(title);
                column.Children.Add(list);
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(column, grid.ColumnDefinitions.Count - 1);
                grid.Children.Add(column);
            }
            new WrapWindow { Title = "配置比较", Content = grid, Width = 1200, Height = 700 }.Show();
        }
    }
}
