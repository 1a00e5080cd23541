/*
 * Holds the register list shown by RegViewPanel and its default collection view, which groups
 * items by RegShowKind and filters them by FilterString. Setting the list rebuilds the view, and
 * changing the filter re-runs it.
 */
using SCADA.CommonLib;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel;
using SCADA.CommonLib.Helper;

namespace SCADA_DAQ.Plugin.MachineUI.ExTool.Uct
{
    public class RegViewPanelViewModel : ObservableObject
    {
        private string _FilterString = "";
        public string FilterString
        {
            get { return _FilterString; }
            set
            {
                if (value != _FilterString)
                {
                    _FilterString = value;
                    // cv is null until RegViewInfos has been set, hence the null check. Refresh
                    // re-evaluates DataFilter for every item.
                    cv?.Refresh();
                    OnPropertyChanged(nameof(FilterString));
                }
            }
        }

        private List<RegViewInfo> _regViewInfos;
        ICollectionView cv;

        public List<RegViewInfo> RegViewInfos
        {
            get { return _regViewInfos; }
            set
            {
                if (_regViewInfos != value)
                {
                    _regViewInfos = value;
                    OnPropertyChanged(nameof(RegViewInfos));

                    // 创建CollectionView并指定分组属性名
                    cv = CollectionViewSource.GetDefaultView(RegViewInfos);
                    // The group key is a property name string, so it must match
                    // RegViewInfo.RegShowKind exactly.
                    cv.GroupDescriptions.Add(new PropertyGroupDescription("RegShowKind"));
                    cv.Filter = DataFilter;
                }
            }
        }
        /// <summary>
        /// 用条件过滤当前集合
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool DataFilter(object obj)
        {
            // An empty filter shows every item.
            if (string.IsNullOrEmpty(FilterString))
            {
                return true;

            }
            // The match is a case-insensitive substring test on the register name, the annotation
            // or the variable, so "temp" matches a name "Temp1". Objects other than RegViewInfo
            // are hidden.
            if (obj is RegViewInfo RegView)
            {
                return RegView.RegInfo.RegName.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0
             || RegView.RegInfo.Comment.Annotation.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0
             || RegView.RegInfo.Comment.Variable.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }

    }
}
