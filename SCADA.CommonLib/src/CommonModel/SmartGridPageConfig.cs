/*
 * Paging state for a grid. Setting Total or PageSize recalculates TotalPage, and a changed
 * TotalPage rebuilds PageIndexSource, the map from labels to page numbers. Setters act only on an
 * actual change, so the cascade runs from Total or PageSize to TotalPage to PageIndexSource.
 * CurrentPage is stored independently and is reset here only when PageSize is zero or less; it is
 * left as is when the page count shrinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA.CommonLib.CommonModel
{
    public class SmartGridPageConfig : ObservableObject
    {
        private int _Total;

        public int Total
        {
            get { return _Total; }
            set
            {
                if (value != _Total)
                {
                    _Total = value;
                    OnTotalPageChanged();
                    OnPropertyChanged(nameof(Total));
                }
            }
        }

        void OnTotalPageChanged()
        {
            if (PageSize > 0)
            {
                // Example: Total 2500 with PageSize 1000 gives 2.5, rounded up to 3 pages; Total 0
                // gives 0 pages.
                TotalPage = (int)Math.Ceiling(_Total / (double)PageSize);
            }
            else
            {
                // A non-positive page size drops the count to 0 and the current page back to 1.
                // Clear empties the current dictionary in place, so no PageIndexSource
                // notification is raised for it.
                TotalPage = 0;
                _CurrentPage = 1;
                OnPropertyChanged(nameof(CurrentPage));
                PageIndexSource.Clear();
            }
        }

        private int _TotalPage;

        public int TotalPage
        {
            get { return _TotalPage; }
            set
            {
                if (value != _TotalPage)
                {
                    _TotalPage = value;
                    // Rebuilds when the entry count or the labels differ. TotalPage 3 gives {"1/3":1,
                    // "2/3":2, "3/3":3}, where the key is the label and the value is the page
                    // number.
                    if (TotalPage != PageIndexSource.Count || !PageIndexSource.ContainsKey($"{_TotalPage}/{_TotalPage}"))
                    {
                        var ss = new Dictionary<string, int>();
                        for (int i = 1; i <= _TotalPage; i++)
                        {
                            ss.Add($"{i}/{_TotalPage}", i);
                        }
                        PageIndexSource = ss;
                    }
                    OnPropertyChanged(nameof(TotalPage));
                }
            }
        }

        /// <summary>
        /// Defaults to 1000 rows, one of the PageSizeSource presets.
        /// </summary>
        private int _PageSize = 1000;

        public SmartGridPageConfig(int pagesize)
        {

        }

        public int PageSize
        {
            get
            {
                return _PageSize;
            }
            set
            {
                if (value != _PageSize)
                {
                    _PageSize = value;
                    OnTotalPageChanged();
                    OnPropertyChanged(nameof(PageSize));
                }
            }
        }

        /// <summary>
        /// Preset choices keyed by display label, with the row count as value.
        /// </summary>
        private Dictionary<string, int> _PageSizeSource = new Dictionary<string, int> {
            {"500行/页",500 },
            {"1000行/页",1000 },
            {"2000行/页",2000 },
            {"10000行/页",10000 },
            {"100000行/页",100000 },
            {"2000000行/页",2000000 },
        };
        public Dictionary<string, int> PageSizeSource
        {
            // Each read returns a fresh copy, so editing the returned dictionary leaves the stored
            // presets unchanged; a null source stays null.
            get { return _PageSizeSource?.ToDictionary(t => t.Key, t => t.Value); }
            set
            {
                // The comparison is by reference: assigning the same instance does nothing, while
                // any other instance replaces it and notifies, even with equal contents.
                if (value != _PageSizeSource)
                {
                    _PageSizeSource = value;
                    OnPropertyChanged(nameof(PageSizeSource));
                }
            }
        }



        private int _CurrentPage = 1;

        public int CurrentPage
        {
            get { return _CurrentPage; }
            set
            {
                if (value != _CurrentPage)
                {
                    _CurrentPage = value;
                    OnPropertyChanged(nameof(CurrentPage));
                }
            }
        }

        /// <summary>
        /// Starts with a single "1/10" entry. When TotalPage is first set to 1 the counts match,
        /// but the key "1/1" is missing, so the map is still rebuilt.
        /// </summary>
        private Dictionary<string, int> _PageIndexSource = new Dictionary<string, int> {
            {"1/10",1},
        };

        public Dictionary<string, int> PageIndexSource
        {
            get { return _PageIndexSource; }
            set
            {
                if (value != _PageIndexSource)
                {

                    _PageIndexSource = value;
                    OnPropertyChanged(nameof(PageIndexSource));
                }
            }
        }
    }
}
