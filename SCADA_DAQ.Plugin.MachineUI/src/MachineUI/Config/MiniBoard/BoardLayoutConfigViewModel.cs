/*
 * Holds the editable layout settings of a mini dashboard and converts them to and from
 * BoardLayoutConfig. Create builds an instance, and Restore copies each stored field into it
 * through the property setters and then clears the edit flags. Choosing a BoardLayout switches
 * three Visibility properties that the generated editor binds to, so only the matrix, CSS or width
 * fields are shown. Rows, Cols and CssStyle read back as 0 or null outside their own layout, and
 * those read-back values are what the explicit conversion copies.
 */
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine.MiniBoard;
using SCADA.CommonLib;
using System.Windows;


namespace SCADA_DAQ.Plugin.MachineUI.Config.MiniBoard
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BoardLayoutConfigViewModel : ObservableObject
    {
        /// <summary>
        /// Backing field, changed only through the BoardLayout setter so that the three
        /// visibilities stay in step with it.
        /// </summary>
        BoardLayout _BoardLayout;

        /// <summary>
        /// Has no default, unlike the other gap and size fields, so RowGap stays null until Restore
        /// or the editor assigns it.
        /// </summary>
        string _RowGap;

        string _ColumnGap = "6px";

        string _Padding = "12px";

        string _MaxWidht = "1fr";

        string _MinWidth = "300px";

        /// <summary>
        /// Starts as Visible, the zero value of Visibility, and is switched only by the BoardLayout
        /// setter; the same holds for the two fields below.
        /// </summary>
        Visibility _MatrixVisibility;

        Visibility _CssVisibility;

        Visibility _WidthVisibility;

        /// <summary>
        /// 仪表板布局方式
        /// </summary>
        [AutoViewProperty("布局方式", Icon = "Material.ViewDashboardOutline")]
        public BoardLayout BoardLayout
        {
            get => _BoardLayout;
            set
            {
                // Visibilities are recomputed only when the layout actually changes; assigning the
                // current value raises no notification.
                if (value != _BoardLayout)
                {
                    _BoardLayout = value;
                    // Exactly one group is shown: Matrix shows rows and columns, Css shows the
                    // style text, and any other layout shows the width fields.
                    if (_BoardLayout == BoardLayout.Matrix)
                    {
                        MatrixVisibility = Visibility.Visible;
                        CssVisibility = Visibility.Collapsed;
                        WidthVisibility = Visibility.Collapsed;
                    }
                    else if (_BoardLayout == BoardLayout.Css)
                    {
                        MatrixVisibility = Visibility.Collapsed;
                        CssVisibility = Visibility.Visible;
                        WidthVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        MatrixVisibility = Visibility.Collapsed;
                        CssVisibility = Visibility.Collapsed;
                        WidthVisibility = Visibility.Visible;
                    }
                    OnPropertyChanged("BoardLayout");
                }
            }
        }

        [AutoViewProperty("行间距", ToolTip = "grid-row-gap")]
        public string RowGap
        {
            get => _RowGap;
            set
            {
                if (value != _RowGap)
                {
                    _RowGap = value;
                    OnPropertyChanged("RowGap");
                }
            }
        }


        [AutoViewProperty("列间距", ToolTip = "grid-column-gap")]
        public string ColumnGap
        {
            get => _ColumnGap;
            set
            {
                if (value != _ColumnGap)
                {
                    _ColumnGap = value;
                    OnPropertyChanged("ColumnGap");
                }
            }
        }


        /// <summary>
        /// 仪表板内边距
        /// </summary>
        [AutoViewProperty("内边距", ToolTip = "padding")]
        public string Padding
        {
            get
            {
                // Null or empty falls back to the default, so after Restore with an empty Padding
                // the field holds the empty string but the property still reads "12px".
                if (string.IsNullOrEmpty(_Padding)) return "12px";
                return _Padding;
            }
            set
            {
                if (value != _Padding)
                {
                    _Padding = value;
                    OnPropertyChanged("Padding");
                }
            }
        }

        /// <summary>
        /// Editor-only state, excluded from JSON; it is derived from BoardLayout and set again
        /// whenever the layout changes.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Visibility MatrixVisibility
        {
            get => _MatrixVisibility;
            set
            {
                if (value != _MatrixVisibility)
                {
                    _MatrixVisibility = value;
                    OnPropertyChanged("MatrixVisibility");
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Visibility CssVisibility
        {
            get => _CssVisibility;
            set
            {
                if (value != _CssVisibility)
                {
                    _CssVisibility = value;
                    OnPropertyChanged("CssVisibility");
                }
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Visibility WidthVisibility
        {
            get => _WidthVisibility;
            set
            {
                if (value != _WidthVisibility)
                {
                    _WidthVisibility = value;
                    OnPropertyChanged("WidthVisibility");
                }
            }
        }

        /// <summary>
        /// 仪表板最大宽度
        /// </summary>
        [AutoViewProperty("最大宽度", VisibilityBinding = "WidthVisibility")]
        public string MaxWidth
        {
            // Shown only for layouts other than Matrix and Css, through WidthVisibility; the
            // setter notifies under the name "MaxWidth".
            get => _MaxWidht; set
            {
                if (value != _MaxWidht)
                {
                    _MaxWidht = value;
                    OnPropertyChanged("MaxWidth");
                }
            }
        }

        [AutoViewProperty("最小宽度", VisibilityBinding = "WidthVisibility")]
        public string MinWidth
        {
            get => _MinWidth; set
            {
                if (value != _MinWidth)
                {
                    _MinWidth = value;
                    OnPropertyChanged("MinWidth");
                }
            }
        }

        int _Rows;

        /// <summary>
        /// 仪表板行数
        /// </summary>
        [AutoViewProperty("行数", Icon = "Material.TableRow", VisibilityBinding = "MatrixVisibility")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Rows
        {
            get
            {
                // Outside Matrix layout the getter reports 0 whatever is stored, and
                // DefaultValueHandling.Ignore leaves a 0 out of the JSON, so a Css board with
                // _Rows = 4 serializes without Rows.
                if (BoardLayout != BoardLayout.Matrix)
                {
                    return 0;
                }
                return _Rows;
            }
            set
            {
                if (value != _Rows)
                {
                    _Rows = value;
                    OnPropertyChanged("Rows");
                }
            }
        }

        int _Cols;



        /// <summary>
        /// 列数
        /// </summary>
        [AutoViewProperty("列数", Icon = "Material.TableColumn", VisibilityBinding = "MatrixVisibility")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Cols
        {
            get
            {
                // Same rule as Rows: 0 outside Matrix layout, and a 0 is omitted from the JSON.
                if (BoardLayout != BoardLayout.Matrix)
                {
                    return 0;
                }
                return _Cols;
            }
            set
            {
                if (value != _Cols)
                {
                    _Cols = value;
                    OnPropertyChanged("Cols");
                }
            }
        }

        string _CssStyle;
        /// <summary>
        /// 样式
        /// </summary>
        [AutoViewProperty("样式", Icon = "Material.FormatLineStyle", VisibilityBinding = "CssVisibility")]
        public string CssStyle
        {
            get
            {
                // Returns null unless the layout is Css; the stored text is kept through a layout
                // switch and shows again when the layout goes back to Css.
                if (BoardLayout != BoardLayout.Css)
                {
                    return null;
                }
                return _CssStyle;
            }
            set
            {
                if (value != _CssStyle)
                {
                    _CssStyle = value;
                    OnPropertyChanged("CssStyle");
                }
            }
        }

        /// <summary>
        /// Copies the layout and the three layout-specific values through their getters, so a
        /// Matrix board gives Rows and Cols with a null CssStyle, while a Css board gives 0 rows
        /// and 0 columns; only these four values are set on the new config.
        /// </summary>
        public static explicit operator BoardLayoutConfig?(BoardLayoutConfigViewModel model)
        {
            return new BoardLayoutConfig()
            {
                BoardLayout = model.BoardLayout,
                Rows = model.Rows,
                Cols = model.Cols,
                CssStyle = model.CssStyle,
            };
        }

        public static BoardLayoutConfigViewModel? Create(BoardLayoutConfig? boardLaytoutConfig)
        {
            // A null config yields a null view model rather than an instance with defaults.
            if (boardLaytoutConfig == null)
            {
                return null;
            }
            var miniBoardLayoutConfig = new BoardLayoutConfigViewModel();
            miniBoardLayoutConfig.Restore(boardLaytoutConfig);
            return miniBoardLayoutConfig;
        }

        internal void Restore(BoardLayoutConfig? miniBoardConfig)
        {
            // A null argument is replaced by a default BoardLayoutConfig, so every property below
            // is still assigned.
            miniBoardConfig ??= new BoardLayoutConfig();
            BoardLayout = miniBoardConfig.BoardLayout;
            RowGap = miniBoardConfig.RowGap;
            ColumnGap = miniBoardConfig.ColumnGap;
            MaxWidth = miniBoardConfig.MaxWidth;
            MinWidth = miniBoardConfig.MinWidth;
            Padding = miniBoardConfig.Padding;
            Rows = miniBoardConfig.Rows;
            Cols = miniBoardConfig.Cols;
            CssStyle = miniBoardConfig.CssStyle;
            // The edit flags are cleared after all setters have run, so the restored instance
            // begins unflagged.
            IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }
    }
}
