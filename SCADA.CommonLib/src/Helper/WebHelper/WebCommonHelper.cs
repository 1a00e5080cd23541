/*
 * Turns reflected properties into view metadata for web forms and grid columns. PropertyToViewItem
 * builds a WebAutoViewItem from a property's AutoViewPropertyAttribute and its type, and caches
 * the result per PropertyInfo until ClearBuff. UpdateElementDefaultValue and UpdateColumntValue
 * then fill values and select options from a live model. Both use GetPropertyOptions to turn a
 * collection named by the attribute into option items.
 */
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SCADA.CommonLib.CommonModel;

namespace SCADA.CommonLib.Helper.WebHelper
{
    public class WebCommonHelper
    {
        public WebCommonHelper()
        {
        }
        /// <summary>
        /// The cache is shared by all callers and threads. Cached items are returned as the same
        /// instances, so later changes made through UpdateElementDefaultValue stay in the cache.
        /// </summary>
        private static ConcurrentDictionary<PropertyInfo, WebAutoViewItem> propertyViewBuff { get; set; } = new ConcurrentDictionary<PropertyInfo, WebAutoViewItem>();
        /// <summary>
        /// Builds a grid column whose editor lists the enum's values, each with its display text as
        /// the label.
        /// </summary>
        public static VxeGridColumn CreateEnumColumn(Type EnumType, string colHeader)
        {

            CellRender render = new CellRender();

            var col = new VxeGridColumn()
            {
                DisplayName = colHeader,
                EditRender = render
            };
            render.Options = EnumHelper.GetValueDisplayDictionary(EnumType).Select(t => new OptionItem() { DisplayText = t.Value, Value = t.Key }).ToList<object>();
            return col;
        }
        internal static WebAutoViewItem PropertyToViewItem(PropertyInfo property)
        {
            // A cache hit can return null, which was cached for a property without the attribute.
            if (propertyViewBuff.TryGetValue(property, out var element))
            {
                return element;
            }
            var att = property.GetCustomAttribute<AutoViewPropertyAttribute>();
            if (att != null)
            {
                element = new WebAutoViewItem(att) { Property = property.Name };
                // Either a ReadOnlyAttribute set to true or the attribute's own IsReadOnly flag
                // makes the field read-only.
                if (property.GetCustomAttribute<ReadOnlyAttribute>()?.IsReadOnly == true || att.IsReadOnly)
                {
                    element.ReadOnly = true;
                }
                element.Propertype = property.PropertyType;
                var ptype = element.Propertype;
                if (ptype.IsEnum || (ptype.IsGenericType && ptype.GetGenericTypeDefinition() == typeof(Nullable<>) && ptype.GenericTypeArguments[0].IsEnum))
                {
                    if (ptype.IsGenericType && ptype.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {

                        element.Options = EnumHelper.GetDisplayDictionary(ptype.GenericTypeArguments[0]).Select(t => new OptionItem() { DisplayText = t.Value, Value = t.Key }).ToList<OptionItem>();
                        // A nullable enum gets a blank first option whose value is an empty
                        // string.
                        element.Options.Insert(0, new OptionItem() { DisplayText = "", Value = "" });

                    }
                    else
                    {
                        element.Options = EnumHelper.GetDisplayDictionary(ptype).Select(t => new OptionItem() { DisplayText = t.Value, Value = t.Key }).ToList<OptionItem>();
                    }
                    element.ElementType = WebElementKind.select;
                }
                else if (ptype == typeof(bool) || ptype == typeof(bool?))
                {
                    // Bool properties become a two-entry select with values true and false. A
                    // bool? property also gets the blank first entry.
                    element.Options = new List<OptionItem>() { new OptionItem() { DisplayText = "是", Value = true }, new OptionItem() { DisplayText = "否", Value = false } };
                    if (ptype == typeof(bool?))
                    {
                        element.Options.Insert(0, new OptionItem() { DisplayText = "", Value = "" });
                    }
                    element.ElementType = WebElementKind.select;
                }
                else if (ptype == typeof(DateTime) || ptype == typeof(DateTime?))
                {

                    element.ElementType = WebElementKind.datetime;
                }
                else if (ptype == typeof(DateRange))
                {
                    element.ElementType = WebElementKind.daterange;
                }
                // This check is independent of the type checks above. For example, a List<string>
                // property is marked Multiple but keeps the default element type.
                if (typeof(IList).IsAssignableFrom(ptype))
                {
                    element.Multiple = true;
                }

                // The interpolation turns a null Icon into an empty string, so both null and empty
                // skip the icon lookup.
                var icn = $"{att.Icon}";
                if (!string.IsNullOrEmpty(icn))
                {
                    element.Icon = IconHelper.GetIcon(icn);
                }
                // If another thread stored an item first, TryAdd fails, and this caller gets its
                // own new instance instead of the stored one.
                propertyViewBuff.TryAdd(property, element);
                return element;
            }
            propertyViewBuff.TryAdd(property, null);
            return null;
        }
        /// <summary>
        /// When either member path is empty, each item shows its ToString text and serves as its
        /// own value. Otherwise both parts are read through the paths.
        /// </summary>
        internal static List<OptionItem> GetPropertyOptions(PropertyInfo prop, AutoViewPropertyAttribute attr, ICollection lst)
        {
            List<OptionItem> options = new List<OptionItem>();
            foreach (var item in lst)
            {
                if (string.IsNullOrEmpty(attr.DisplayMemberPath) || string.IsNullOrEmpty(attr.SelectedValuePath))
                {
                    options.Add(new OptionItem() { DisplayText = $"{item}", Value = item });
                }
                else
                {
                    options.Add(new OptionItem() { DisplayText = $"{item.GetValueByPath(attr.DisplayMemberPath)}", Value = item.GetValueByPath(attr.SelectedValuePath) });
                }
            }
            // Nullable value types and any class type, string included, get a blank first option
            // with an empty-string value.
            if ((prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)) || prop.PropertyType.IsClass)
            {
                options.Insert(0, new OptionItem() { DisplayText = "", Value = "" });
            }
            return options;
        }

        /// <summary>
        /// Copies the model's current value into the item. Options and the select type are replaced
        /// only when OptionItemsSource points to a value that is an ICollection.
        /// </summary>
        internal static void UpdateElementDefaultValue(object srcModel, WebAutoViewItem item)
        {
            item.DefaultValue = srcModel.GetValueByPath(item.Property);
            var prop = srcModel.GetPropertyInfoByPath(item.Property);
            var attr = item?.AutoViewProperty;
            if (attr?.OptionItemsSource != null)
            {
                if (srcModel.GetValueByPath(attr.OptionItemsSource) is ICollection lst)
                {
                    item.ElementType = WebElementKind.select;
                    var options = GetPropertyOptions(prop, attr, lst);

                    item.Options = options;
                    if (attr.StringType == StringType.IsLimited)
                    {
                        item.AllowCreate = false;
                    }
                }

            }
        }
        /// <summary>
        /// Drops every cached item, including cached nulls, so each property is evaluated again on
        /// its next request.
        /// </summary>
        public static void ClearBuff()
        {
            propertyViewBuff.Clear();
        }

        internal static void UpdateColumntValue(object srcModel, VxeGridColumn item)
        {
            var prop = srcModel.GetPropertyInfoByPath(item.Property);
            var attr = item.AutoViewProperty;
            if (attr == null)
            {
                // Falls back to reading the attribute from the property when the column does not
                // carry one.
                attr = prop.GetCustomAttribute<AutoViewPropertyAttribute>();
            }
            if (attr?.OptionItemsSource != null)
            {
                if (srcModel.GetValueByPath(attr.OptionItemsSource) is ICollection lst)
                {
                    // A collection-typed property gets a multi-select that receives the raw source
                    // objects. OptionProps tells the front end which member paths supply the label
                    // and the value.
                    if (typeof(ICollection).IsAssignableFrom(prop.PropertyType))
                    {
                        item.EditRender = new CellRender()
                        {
                            Props = new VxeSelectProps()
                            {
                                Multiple = true,
                                Filterable = false
                            },
                            Options = new List<object>(),
                            OptionProps = new OptionItem() { DisplayText = attr.DisplayMemberPath, Value = attr.SelectedValuePath }
                        };
                        foreach (var o in lst)
                        {
                            item.EditRender.Options.Add(o);
                        }
                    }
                    else
                    {
                        // Single-value properties get the prepared option items, boxed as objects
                        // to fit the renderer's list type.
                        var options = GetPropertyOptions(prop, attr, lst);

                        item.EditRender = new CellRender()
                        {
                            Options = options.Select(t => (object)t).ToList()
                        };
                    }

                }

            }
        }


    }
}
