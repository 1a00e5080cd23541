/*
 * Non-generic base for named parameters that a UI can display and edit. It holds display metadata
 * (name, unit, bindings, icon, spans, validation type) and a ParameterChanged event. The static
 * Create overloads return the item already stored under a name in the shared ParamerItems
 * dictionary, or construct a new AutoSaveParameterItem<T>. ResetAllParameter walks that dictionary
 * and calls each item's ResetToDefaultValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace SCADA.CommonLib
{
    public class AutoSaveParameterItem : ObservableObject
    {
        public string DisplayName { get; set; } = "";

        public string ParameterPath { get; protected set; }

        public string LanguageSourceKey { get; set; }

        public FileType FileType = FileType.AllFile;

        public bool ShowButton { get; set; } = true;

        public bool IsReadOnly { get; set; }

        public string Desc { get; set; }

        public object Icon { get; set; }

        public Binding IsEnableBinding { get; set; }

        public Binding VisibilityBinding { get; set; }

        public Binding Command { get; set; }

        public event EventHandler<EventArgs> ParameterChanged;


        protected void OnParameterChanged()
        {
            // Raised with null event args, so subscribers cannot rely on the second argument.
            ParameterChanged?.Invoke(this, null);
        }

        public int RowSpan { get; set; } = 1;

        public int ColumnSpan { get; set; } = 1;

        public string Unit { get; set; }

        public StringType StringType { get; set; }

        public IEnumerable ItemsSource { get; set; }

        public bool IsEncrypt { get; set; }
        public object ToolTip { get; set; }

        /// <summary>
        /// Internal, so types outside this assembly cannot derive from it or construct it directly.
        /// </summary>
        internal AutoSaveParameterItem()
        {

        }
        public static AutoSaveParameterItem<T> Create<T>(string parameterName, T defaulValue, bool isEncrypt = false)
        {
            // The lock covers only the lookup and construction. The wider overloads set properties
            // on the returned item outside it.
            lock (ParamerItems)
            {
                if (ParamerItems.ContainsKey(parameterName))
                {
                    // The cast throws InvalidCastException if the name is stored with a different
                    // T, e.g. Create<int>("A", 0) when "A" holds an AutoSaveParameterItem<string>.
                    return (AutoSaveParameterItem<T>)ParamerItems[parameterName];
                }
                else
                {
                    // The default value is used only here. For an existing name it is ignored.
                    return new AutoSaveParameterItem<T>(parameterName, defaulValue, isEncrypt);
                }
            }
        }

        public static AutoSaveParameterItem<T> Create<T>(string parameterName, T defaulValue, string displayName, string unit, bool isEncrypt = false)
        {
            var result = Create(parameterName, defaulValue, isEncrypt);
            // Overwrites DisplayName and Unit even when an existing item was returned.
            result.DisplayName = displayName;
            result.Unit = unit;
            return result;
        }

        public static AutoSaveParameterItem<T> Create<T>(string parameterName, T defaulValue, string displayName, string unit, Binding isEnableBinding, bool isEncrypt = false)
        {
            var result = Create(parameterName, defaulValue, isEncrypt);
            result.DisplayName = displayName;
            result.Unit = unit;
            result.IsEnableBinding = isEnableBinding;
            return result;
        }

        /// <summary>
        /// Keyed by parameter name and shared across every T.
        /// </summary>
        protected static Dictionary<string, AutoSaveParameterItem> ParamerItems { get; } = new Dictionary<string, AutoSaveParameterItem>();

        public virtual void ResetToDefaultValue() { }

        /// <summary>
        /// 重置参数中心的所有参数值
        /// </summary>
        public static void ResetAllParameter()
        {
            foreach (var item in ParamerItems)
            {
                // The base ResetToDefaultValue does nothing, so only items whose type overrides it
                // are actually reset.
                item.Value.ResetToDefaultValue();
            }
        }
    }
}
