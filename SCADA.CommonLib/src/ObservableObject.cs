/*
 * Base class for data models that raises change notifications, tracks whether an instance has been
 * edited and reports validation errors through IDataErrorInfo from data-annotation attributes.
 * Setters call Set or OnPropertyChanged, which resolves the property by path and looks up a shared
 * per-property cache of whether ModifyIgnore is present. It then sets IsModified, raises an
 * AdvPropertyChangedEventArgs, forwards the change to Parent under the property name that holds
 * this instance, and finally raises a change for "Error" so bound views re-read validation. Error
 * combines attribute validation, the DataCheck delegate and ExternalError, returning the first
 * that reports something.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace SCADA.CommonLib
{

    [Serializable]
    public class ObservableObject : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Shared by every instance and subclass, keyed by PropertyInfo. The value is true when
        /// that property carries ModifyIgnore, so attribute lookup happens once per property until
        /// ClearBuffer empties it.
        /// </summary>
        private static ConcurrentDictionary<PropertyInfo, bool> propertyModifyIngoreBuff = new ConcurrentDictionary<PropertyInfo, bool>();
        private bool _IsModified = false;
        private bool _IsDeleted;


        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string this[string columnName] //"DataBaseInfo.DataHost"
        {
            get
            {
                // columnName may be a dotted path; its value is read by path and only that
                // member's attributes are checked. Messages are joined with newlines, and an empty
                // string means valid.
                var vc = new ValidationContext(this, null, null) { MemberName = columnName };
                var vr = new List<ValidationResult>();
                var isSuccess = Validator.TryValidateProperty(Helper.ReflectionHelper.GetValueByPath(this, columnName), vc, vr);
                if (vr.Count > 0)
                    return string.Join(Environment.NewLine, vr.Select(r => r.ErrorMessage).ToArray());

                return string.Empty;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public string ExternalError
        {
            get;//外部错误，主要用于服务器端检查
            set;
        }


        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string Error
        {
            get
            {

                var vc = new ValidationContext(this, null, null);
                var vr = new List<ValidationResult>();
                // Passing true checks every validation attribute, not only Required.
                var isSuccess = Validator.TryValidateObject(this, vc, vr, true);
                if (vr.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var r in vr)
                    {
                        // Each result adds one line per member name, prefixed with the display
                        // name when one exists. A result with no member names adds nothing.
                        foreach (var fieldName in r.MemberNames)
                        {
                            var fname = GetDisplayName(fieldName);
                            if (!string.IsNullOrEmpty(fname))
                                sb.AppendLine(fname + "设置不正确:   " + r.ErrorMessage);
                            else
                                sb.AppendLine(r.ErrorMessage);
                        }
                    }
                    return sb.ToString();
                }

                // DataCheck is consulted only when attribute validation passed. A null result
                // falls through to ExternalError, but a non-null one, even an empty string, is
                // returned as is.
                if (DataCheck != null)
                {
                    var checkRes = DataCheck(this);
                    if (checkRes != null)
                    {
                        return checkRes;
                    }
                }
                if (!string.IsNullOrEmpty(ExternalError))
                    return ExternalError;
                return string.Empty;

            }
        }



        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Passes null for isModifyIgnore, so the ModifyIgnore attribute alone decides whether the
        /// change marks the object modified.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string info = null)
        {
            OnPropertyChanged(info, null);
        }

        /// <summary>
        /// Assigns the field and raises PropertyChanged when the value differs; returns whether it changed.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the default equality comparer; equal values raise nothing and leave IsModified
            // untouched.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public static void ClearBuffer()
        {
            propertyModifyIngoreBuff.Clear();
        }

        /// <summary>
        /// With isModifyIgnore null, the cached attribute flag decides; passing false keeps the
        /// change from setting IsModified while still raising the events.
        /// </summary>
        protected virtual void OnPropertyChanged(string info, bool? isModifyIgnore)
        {
            // An empty name raises no event at all, not even the Error notification.
            if (string.IsNullOrEmpty(info))
                return;
            // Names are resolved as paths; an unknown name is only traced, and nothing is raised.
            var pInfo = Helper.ReflectionHelper.GetPropertyInfoByPath(this, info);
            if (pInfo == null)
            {
                Trace.WriteLine($"{GetType()}  OnPropertyChanged: 属性名称错误 {info}");
                return;

            }

            // First call for a property: reads the attribute, marks modified if absent, and caches
            // the flag. Later calls reuse the cached flag.
            if (propertyModifyIngoreBuff.TryGetValue(pInfo, out var e) == false)
            {
                var ignore = pInfo?.GetCustomAttribute<ModifyIgnoreAttribute>();
                if (ignore == null && isModifyIgnore != false)
                    IsModified = true;
                if (isModifyIgnore != true)
                    e = ignore != null;
                propertyModifyIngoreBuff.TryAdd(pInfo, e);
            }
            else if (e == false && isModifyIgnore != false)
                IsModified = true;
            {
                // IsModifyIgnore on the arguments lets listeners tell bookkeeping changes from
                // data edits.
                PropertyChanged?.Invoke(this, new AdvPropertyChangedEventArgs(info) { IsModifyIgnore = e, });

                // Only non-ignored changes bubble up. The parent handles them as a change of its
                // own property, which can mark it modified and bubble further.
                if (!string.IsNullOrEmpty(ParentPropertyName) && e == false)
                {
                    Parent?.OnPropertyChanged(ParentPropertyName);
                }
            }
            // Reached after every resolved change so error displays refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Error"));

        }



        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public DelegateDataCheck DataCheck
        {
            get;
            set;
        }


        /// <summary>
        /// 对象是否经过修改，将在save时保存数据
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [ModifyIgnore]
        public bool IsModified
        {
            get
            {
                return _IsModified;
            }

            set
            {
                // Raised directly rather than through OnPropertyChanged, so toggling the flag
                // neither recurses, forwards to Parent nor raises the Error notification.
                if (value != _IsModified)
                {
                    _IsModified = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsModified"));
                }
            }
        }

        /// <summary>
        /// New instances start as new items until a caller clears this.
        /// </summary>
        private bool _IsNewItem = true;
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [ModifyIgnore]
        public bool IsNewItem
        {
            get
            {
                return _IsNewItem;
            }

            set
            {
                if (value != _IsNewItem)
                {
                    _IsNewItem = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsNewItem"));
                }
            }
        }



        /// <summary>
        /// 是否需要删除,支持UpdateModel
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [ModifyIgnore]
        public bool IsDeleted
        {
            get
            {
                return _IsDeleted;
            }
            set
            {
                if (value != _IsDeleted)
                {
                    _IsDeleted = value;
                    // Goes through OnPropertyChanged, so listeners and the Error refresh see it,
                    // while ModifyIgnore keeps it from setting IsModified.
                    OnPropertyChanged("IsDeleted");
                }
            }
        }


        /// <summary>  
        /// 获取属性的显示名称  
        /// </summary>  
        /// <param name="propertyName">属性的名字</param>  
        /// <returns>属性的DisplayName</returns>  
        public string GetDisplayName(string propertyName)
        {
            // DisplayNameAttribute wins over AutoViewPropertyAttribute; with neither present the
            // empty result makes Error print the bare message.
            var pInfo = this.GetType().GetProperty(propertyName);
            var attr = pInfo.GetCustomAttributes(
            typeof(DisplayNameAttribute), false
            ).FirstOrDefault() as DisplayNameAttribute;
            if (attr != null)
                return attr.DisplayName;

            var attr2 = pInfo.GetCustomAttributes(
         typeof(AutoViewPropertyAttribute), false
         ).FirstOrDefault() as AutoViewPropertyAttribute;
            if (attr2 != null)
                return attr2.DisplayName;

            return "";
        }

        public string GetColumnName(string propertyName)
        {
            // Returns the Name of the ColumnAttribute on the property, or an empty string when the
            // property has none.
            var pInfo = this.GetType().GetProperty(propertyName);
            var attr = pInfo.GetCustomAttributes(
            typeof(ColumnAttribute), false
            ).FirstOrDefault() as ColumnAttribute;
            if (attr != null)
                return attr.Name;
            return "";
        }

        private ObservableObject _Parent;
        private string _ParentPropertyName;

        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ObservableObject Parent
        {
            get { return _Parent; }
            set
            {
                if (value != _Parent)
                {
                    _Parent = value;
                    // Parent has no ModifyIgnore, so assigning a different parent marks this
                    // object modified.
                    OnPropertyChanged("Parent");
                }
            }
        }

        private string ParentPropertyName
        {
            get
            {
                // The search runs only while no name is stored; once found, the name is kept and
                // not searched again.
                if (string.IsNullOrEmpty(_ParentPropertyName))
                {
                    if (Parent != null)
                    {
                        var pInfos = Helper.ReflectionHelper.GetProperties(Parent);
                        var t = this.GetType();
                        foreach (var pInfo in pInfos)
                        {
                            // Matches on the exact property type and reference identity, and the
                            // first match wins. If nothing matches the name stays empty and
                            // changes are not forwarded.
                            if (pInfo.PropertyType == t && pInfo.GetValue(Parent, null) == this)
                            {
                                _ParentPropertyName = pInfo.Name;
                                break;
                            }
                        }
                    }
                }
                return _ParentPropertyName;
            }
        }


        /// <summary>
        /// Detaches every subscribed handler one by one, leaving PropertyChanged with no listeners.
        /// </summary>
        public void ClearAllEvent()
        {
            if (this.PropertyChanged == null) return;
            Delegate[] delList = PropertyChanged?.GetInvocationList();
            if (delList == null)
                return;
            foreach (var del in delList)
            {
                PropertyChanged -= del as PropertyChangedEventHandler;
            }
        }

        /// <summary>
        /// Returns error text for the model, or null when the model passes the check.
        /// </summary>
        public delegate string DelegateDataCheck(ObservableObject model);
    }

}
