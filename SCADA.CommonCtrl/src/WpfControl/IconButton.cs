using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using System.Windows;
using System.Windows.Controls;

namespace SCADA.CommonCtrl.WpfControl
{
    /// <summary>
    /// 图标按钮的公共属性: 标题、图标、ButtonKind(给出默认图标与标题)、样式、显示方式、实心(选中)
    /// </summary>
    public class BaseIconButton : Button
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string), typeof(BaseIconButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon),
            typeof(object), typeof(BaseIconButton), new PropertyMetadata(null));

        public static readonly DependencyProperty ButtonKindProperty = DependencyProperty.Register(nameof(ButtonKind),
            typeof(ButtonKind), typeof(BaseIconButton), new PropertyMetadata(ButtonKind.None, OnButtonKindChanged));

        public static readonly DependencyProperty ButtonStyleProperty = DependencyProperty.Register(nameof(ButtonStyle),
            typeof(ControlStyle), typeof(BaseIconButton), new PropertyMetadata(ControlStyle.Default));

        public static readonly DependencyProperty DisplayModelProperty = DependencyProperty.Register(nameof(DisplayModel),
            typeof(DisplayModel), typeof(BaseIconButton), new PropertyMetadata(DisplayModel.All));

        public static readonly DependencyProperty IsSolidProperty = DependencyProperty.Register(nameof(IsSolid),
            typeof(bool), typeof(BaseIconButton), new PropertyMetadata(false));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public ButtonKind ButtonKind
        {
            get { return (ButtonKind)GetValue(ButtonKindProperty); }
            set { SetValue(ButtonKindProperty, value); }
        }

        public ControlStyle ButtonStyle
        {
            get { return (ControlStyle)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        public DisplayModel DisplayModel
        {
            get { return (DisplayModel)GetValue(DisplayModelProperty); }
            set { SetValue(DisplayModelProperty, value); }
        }

        /// <summary>
        /// 实心显示(强调底色), 如分组过滤按钮的选中状态
        /// </summary>
        public bool IsSolid
        {
            get { return (bool)GetValue(IsSolidProperty); }
            set { SetValue(IsSolidProperty, value); }
        }

        private static void OnButtonKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (BaseIconButton)d;
            var (title, icon) = NormalIcon.GetButtonKindInfo((ButtonKind)e.NewValue);
            // A title or icon set by the caller stays; the kind only fills what is missing.
            if (button.Title == null || button.Title == NormalIcon.GetButtonKindInfo((ButtonKind)e.OldValue).Title)
            {
                button.Title = title;
            }
            if (icon != null && (button.Icon == null || button.Icon is FrameworkElement fe && Equals(fe.Tag, e.OldValue)))
            {
                var element = NormalIcon.CreateIcon(icon);
                element.Tag = e.NewValue;
                button.Icon = element;
            }
        }
    }

    /// <summary>
    /// 图标按钮: 图标 + 标题(无标题时显示 Content)
    /// </summary>
    public class IconButton : BaseIconButton
    {
        static IconButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
        }
    }

    /// <summary>
    /// "打开文件"按钮: 点击后选择文件, 选定后触发 Click
    /// </summary>
    public class OpenFileButton : IconButton
    {
        static OpenFileButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OpenFileButton), new FrameworkPropertyMetadata(typeof(OpenFileButton)));
        }

        public OpenFileButton()
        {
            ButtonKind = ButtonKind.Import;
        }

        public class OpenFileButtonMouseEventArgs : RoutedEventArgs
        {
            public OpenFileButtonMouseEventArgs(string openFileName)
            {
                OpenFileName = openFileName;
            }

            public string OpenFileName { get; }
        }

        /// <summary>
        /// 文件类型(对话框的过滤器)
        /// </summary>
        public FileType FileType { get; set; } = FileType.AllFile;

        /// <summary>
        /// 选定文件后触发
        /// </summary>
        public new event System.EventHandler<OpenFileButtonMouseEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = DialogHelper.GetFilter(FileType), Title = Title ?? $"{Content}" };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                Click?.Invoke(this, new OpenFileButtonMouseEventArgs(dialog.FileName));
            }
        }
    }

    /// <summary>
    /// 工具栏按钮
    /// </summary>
    public class ToolBarButton : IconButton
    {
        static ToolBarButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolBarButton), new FrameworkPropertyMetadata(typeof(ToolBarButton)));
        }
    }

    /// <summary>
    /// 工具栏"打开文件"按钮: 点击后选择文件, 选定后触发 Click
    /// </summary>
    public class ToolBarOpenFile : ToolBarButton
    {
        public ToolBarOpenFile()
        {
            ButtonKind = ButtonKind.FileImport;
        }

        public class OpenFileButtonBouseEventArgs : RoutedEventArgs
        {
            public OpenFileButtonBouseEventArgs(string openFileName)
            {
                OpenFileName = openFileName;
            }

            public string OpenFileName { get; }
        }

        /// <summary>
        /// 文件类型(对话框的过滤器)
        /// </summary>
        public FileType FileType { get; set; } = FileType.AllFile;

        /// <summary>
        /// 选定文件后触发
        /// </summary>
        public new event System.EventHandler<OpenFileButtonBouseEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = DialogHelper.GetFilter(FileType), Title = Title };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                Click?.Invoke(this, new OpenFileButtonBouseEventArgs(dialog.FileName));
            }
        }
    }

    public class FolderBrowserMouseEventArgs : RoutedEventArgs
    {
        public FolderBrowserMouseEventArgs(string selectPath)
        {
            SelectPath = selectPath;
        }

        public string SelectPath { get; }
    }

    /// <summary>
    /// 工具栏"选择文件夹"按钮: 点击后选择文件夹, 选定后触发 Click
    /// </summary>
    public class ToolBarFolderSelect : ToolBarButton
    {
        public ToolBarFolderSelect()
        {
            Icon = NormalIcon.CreateIcon("Material.FolderOpen");
        }

        public new event System.EventHandler<FolderBrowserMouseEventArgs> Click;

        protected override void OnClick()
        {
            base.OnClick();
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = ToolTip?.ToString() ?? Title })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Click?.Invoke(this, new FolderBrowserMouseEventArgs(dialog.SelectedPath));
                }
            }
        }
    }
}
