/*
 * Keeps one setting of type T in step with the user configuration store. The constructor loads the
 * setting from the plain or encrypted config under ParameterPath, and each later change is written
 * straight back through OnParameterChanging. Edits made inside the value also save, not only
 * replacing Value. RegisterPropertyChanged subscribes to the value, to its nested notifying or
 * list properties not marked XmlIgnore, and to list items, and the two handlers turn those
 * notifications into a save plus change events. The shared ParamerItems registry, locked on
 * itself, maps each path to the first item created for it.
 */
using SCADA.CommonLib.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace SCADA.CommonLib
{
    /// <summary>
    /// 对象参数
    /// </summary>
    [DefaultProperty("Value")]
    public class AutoSaveParameterItem<T> : AutoSaveParameterItem
    {
        /// <summary>
        /// Backing field; it starts as default(T), so the constructor's first assignment through
        /// Value is compared against that.
        /// </summary>
        private T _Value;
        /// <summary>
        /// 默认参数
        /// </summary>
        public T DefaultValue { get; set; }

        /// <summary>
        /// 参数对象
        /// </summary>
        /// <param name="parameterPath">参数存储路径</param>
        /// <param name="defaulValue">默认</param>
        /// <param name="isEncrypt">是否加密</param>
        internal AutoSaveParameterItem(string parameterPath, T defaulValue, bool isEncrypt = false)
        {
            ParameterPath = parameterPath;
            IsEncrypt = isEncrypt;
            DefaultValue = defaulValue;
            // Value is assigned through its setter, so a loaded value that differs from default(T)
            // is written back to the config and raises change events before the item is
            // registered.
            if (isEncrypt == false)
            {
                Value = XmlUserConfig.GetUserCfg<T>(ParameterPath, defaulValue);
            }
            else
            {
                Value = XmlUserConfig.GetEncyptCfg<T>(ParameterPath, defaulValue);
            }
            // Only the first item for a path is registered; a second item created with the same
            // path still loads and saves, but it is not in ParamerItems.
            lock (ParamerItems)
            {
                if (ParamerItems.ContainsKey(ParameterPath) == false)
                {
                    ParamerItems.Add(ParameterPath, this);
                }
            }
        }
        /// <summary>
        /// 重置到默认配置
        /// </summary>
        public override void ResetToDefaultValue()
        {
            Value = DefaultValue;
        }
        /// <summary>
        /// 参数值
        /// </summary>
        public T Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Change test: two nulls count as equal and otherwise Equals decides, so for T =
                // int assigning 5 over 5 does nothing, while 5 over 0 saves and notifies.
                if ((value != null && !value.Equals(_Value))
                    || (_Value != null && !_Value.Equals(value)))
                {
                    // Detaches the handler from the outgoing value so its later edits no longer
                    // save this parameter.
                    if (_Value is INotifyPropertyChanged oldNotify)
                    {
                        oldNotify.PropertyChanged -= NotifyProperty_PropertyChanged;
                    }
                    RegisterPropertyChanged(value);
                    _Value = value;
                    OnPropertyChanged(nameof(Value));
                    OnParameterChanging();
                }
            }
        }

        //注销属性值变化
        private void UnRegisterPropertyChanged(object value)
        {
            // Walks the same object graph as RegisterPropertyChanged, skipping XmlIgnore
            // properties, to detach both handlers from an item that leaves a collection.
            if (value is INotifyPropertyChanged notify && !(value is INotifyCollectionChanged))
            {
                notify.PropertyChanged -= NotifyProperty_PropertyChanged;
                foreach (var item in ReflectionHelper.GetProperties(value))
                {
                    var ignoreAttribute = item.GetCustomAttribute<XmlIgnoreAttribute>();
                    // Only properties whose declared type is a notifying type or IList are
                    // followed; a property declared as object that holds such a value is not
                    // walked.
                    if (typeof(INotifyPropertyChanged).IsAssignableFrom(item.PropertyType) || typeof(IList).IsAssignableFrom(item.PropertyType))
                    {
                        if (ignoreAttribute == null)
                        {
                            var itemValue = item.GetValue(value, null);
                            UnRegisterPropertyChanged(itemValue);
                        }
                    }
                }
            }
            else if (value is IList list )
            {
                if (value is INotifyCollectionChanged collectionObject)
                {
                    collectionObject.CollectionChanged -= NotifyCollection_CollectionChanged;
                }
                foreach (var item in list)
                {
                    if (item is INotifyPropertyChanged)
                    {
                        UnRegisterPropertyChanged(item as INotifyPropertyChanged);
                    }
                }
            }
        }
        //注册属性值变化
        private void RegisterPropertyChanged(object value)
        {
            //通知属性状态
            if (value is INotifyPropertyChanged notify && !(value is INotifyCollectionChanged))
            {
                // The INotifyCollectionChanged exclusion above sends observable collections to the
                // list branch below, so they are watched through CollectionChanged rather than
                // PropertyChanged.
                notify.PropertyChanged += NotifyProperty_PropertyChanged;
                foreach (var item in ReflectionHelper.GetProperties(value))
                {
                    var ignoreAttribute = item.GetCustomAttribute<XmlIgnoreAttribute>();
                    if (typeof(INotifyPropertyChanged).IsAssignableFrom(item.PropertyType) || typeof(IList).IsAssignableFrom(item.PropertyType))
                    {
                        if (ignoreAttribute == null)
                        {
                            var itemValue = item.GetValue(value, null);
                            RegisterPropertyChanged(itemValue);
                        }
                    }
                }
            }
            //通知集合变化
            if (value is IList list )
            {
                if (value is INotifyCollectionChanged collectionObject)
                {
                    collectionObject.CollectionChanged += NotifyCollection_CollectionChanged;
                }
                // Items that are not notifying objects, such as strings or numbers, get no
                // handler, so changing one in place is seen only through the collection's Replace
                // event.
                foreach (var item in list)
                {
                    if (item  is INotifyPropertyChanged)
                    {
                        RegisterPropertyChanged(item as INotifyPropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Add, Remove, Replace and Reset save. Move is ignored, so reordering does not write
        /// the config.
        /// </summary>
        private void NotifyCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add
                || e.Action == NotifyCollectionChangedAction.Remove
                || e.Action == NotifyCollectionChangedAction.Replace
                || e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Raises the change, saves through OnParameterChanging (which itself raises
                // OnParameterChanged), then raises OnParameterChanged once more.
                OnPropertyChanged(nameof(Value));
                OnParameterChanging();
                OnParameterChanged();
                // Added items are subscribed and removed ones detached after the save; a Reset
                // carries no item lists, so nothing is attached or detached for it.
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        RegisterPropertyChanged(item);
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        UnRegisterPropertyChanged(item);
                    }
                }
            }
        }

        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name is ignored, so such a notification does not save.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                return;
            }
            // The name is resolved on the sender as a path; if it cannot be resolved, propertyInfo
            // is null and the change still saves, while changes to XmlIgnore properties, which XML
            // serialization leaves out, do not save.
            var propertyInfo = ReflectionHelper.GetPropertyInfoByPath(sender, e.PropertyName);
            if (propertyInfo?.GetCustomAttribute<XmlIgnoreAttribute>() == null)
            {
                OnPropertyChanged(nameof(Value));
                OnParameterChanging();
                // Subscribes the property's new value, so an object assigned into a nested
                // property also saves on its own later edits.
                RegisterPropertyChanged(ReflectionHelper.GetValueByPath(sender, e.PropertyName));
            }
        }
        /// <summary>
        /// 参数发生改变事件
        /// </summary>
        protected void OnParameterChanging()
        {
            // Writes the whole current Value under ParameterPath to the store matching IsEncrypt,
            // synchronously on the thread that made the change.
            if (IsEncrypt == false)
            {
                XmlUserConfig.SetUserCfg<T>(ParameterPath,Value);
            }
            else
            {
                XmlUserConfig.SetEncryptCfg<T>(ParameterPath,Value);
            }
            OnParameterChanged();
        }

        /// <summary>
        /// 重置到默认值
        /// </summary>
        public void Reset()
        {
            Value = DefaultValue;
        }
        /// <summary>
        /// 转化为真实值
        /// </summary>
        /// <param name="parameterItem"></param>
        public static implicit operator T(AutoSaveParameterItem<T> parameterItem)
        {
            // A null item throws NullReferenceException.
            return parameterItem.Value;
        }

        /// <summary>
        /// 当前是否可用
        /// </summary>
        public bool IsEnable
        {
            get
            {
                // Without a converter a bool source item is read directly; with a converter the
                // source must be an item of this same T, otherwise this returns true. A converter
                // must return a bool or the cast throws.
                if (IsEnableBinding != null)
                {
                    if (IsEnableBinding.Converter == null && IsEnableBinding.Source is AutoSaveParameterItem<bool> enableItem)
                    {
                        return enableItem.Value;
                    }
                    if (IsEnableBinding.Source is AutoSaveParameterItem<T> item)
                    {
                        if (IsEnableBinding.Converter != null)
                        {
                            // The converter receives only the value; target type, parameter and
                            // culture are passed as null.
                            return (bool)IsEnableBinding.Converter.Convert(item.Value, null, null, null);
                        }
                    }
                }
                return true;
            }
        }
    }
}
