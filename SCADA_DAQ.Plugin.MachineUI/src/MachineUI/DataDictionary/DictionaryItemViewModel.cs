/*
 * Edits one data dictionary entry whose type decides which fields apply: 范围表 uses a MinValue to
 * MaxValue range, and any other type uses Key. The typed getters hide the inactive fields by
 * returning null, while their backing fields keep whatever was entered. The _Str properties wrap
 * the nullable numbers as text, show "N/A" for null and parse input with double.TryParse. Create
 * and Restore load a DictionaryItem into the view model, and the explicit cast builds one back
 * from the typed getters.
 */
using SCADA.CommonLib;
using SCADA.DataDictionary;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.DataDictionary
{
    public class DictionaryItemViewModel : ObservableObject
    {
        /// <summary>
        /// Plain property with no change notice; Restore sets it, but the explicit cast does not
        /// copy it to the DictionaryItem.
        /// </summary>
        public string ID { get; set; }

        string _DictionaryName;
        /// <summary>
        /// 字典名称
        /// </summary>
        [AutoViewProperty(DisplayName = "字典名称", Icon = "Material.KeyOutline")]
        [Required]
        [StringLength(100, MinimumLength = 1)]
        public string DictionaryName
        {
            get { return this._DictionaryName; }
            set
            {
                if (value != this._DictionaryName)
                {
                    this._DictionaryName = value;
                    this.OnPropertyChanged("DictionaryName");
                }
            }
        }
        /// <summary>
        /// New entries start enabled.
        /// </summary>
        bool _IsEnable = true;
        [AutoViewProperty(DisplayName = "启用")]
        public bool IsEnable
        {
            get
            {
                return this._IsEnable;
            }
            set
            {
                if (value != this._IsEnable)
                {
                    this._IsEnable = value;
                    this.OnPropertyChanged("IsEnable");
                }
            }
        }


        DictionaryType _DictionaryType;
        /// <summary>
        /// 字典类型
        /// </summary>
        [AutoViewProperty(DisplayName = "字典类型")]
        public DictionaryType DictionaryType
        {
            get { return this._DictionaryType; }
            set
            {
                if (value != this._DictionaryType)
                {
                    this._DictionaryType = value;
                    this.OnPropertyChanged("DictionaryType");
                    // The three text wrappers read through the type-filtered getters, so a type
                    // change alters what they display and they must be re-announced with it.
                    this.OnPropertyChanged("Key_Str");
                    this.OnPropertyChanged("MaxValue_Str");
                    this.OnPropertyChanged("MinValue_Str");
                }
            }
        }

        /// <summary>
        /// Backing field for Key; the value survives a switch to 范围表 and reappears when the type is
        /// switched back.
        /// </summary>
        double? _Key;
        [AutoViewProperty(DisplayName = "字典Key")]
        public string Key_Str
        {
            // Reads the filtered Key, so under 范围表 this shows "N/A" even when a key is stored.
            get { return this.Key == null ? "N/A" : $"{this.Key}"; }
            set
            {
                // Parsing uses the current culture; "12.5" stores 12.5, while "abc" or an empty
                // string clears the key to null.
                if (double.TryParse(value, out double d))
                {
                    // Compares with the backing field, not the filtered getter, so input is stored
                    // even while the type hides Key.
                    if (this._Key != d)
                    {
                        this.Key = d;
                        OnPropertyChanged("Key");
                    }
                }
                else
                {
                    if (this._Key != null)
                    {
                        this.Key = null;
                        OnPropertyChanged("Key");
                    }
                }
            }
        }

        /// <summary>
        /// 字典Key
        /// </summary>
        public double? Key
        {
            // Key is visible only outside 范围表; MinValue and MaxValue below apply the opposite
            // rule.
            get { return this.DictionaryType != DictionaryType.范围表 ? this._Key : null; }
            set
            {
                if (value != this._Key)
                {
                    this._Key = value;
                    this.OnPropertyChanged("Key");
                }
            }
        }
        /// <summary>
        /// 范围起点
        /// </summary>
        [AutoViewProperty(DisplayName = "范围起点")]
        public string MinValue_Str
        {
            // Same text handling as Key_Str, applied to the range start; under any type other than
            // 范围表 it shows "N/A".
            get { return this.MinValue == null ? "N/A" : $"{this.MinValue}"; }
            set
            {
                if (double.TryParse(value, out double d))
                {
                    if (this._MinValue != d)
                    {
                        this.MinValue = d;
                        OnPropertyChanged("MinValue");
                    }
                }
                else
                {
                    if (this._MinValue != null)
                    {
                        this.MinValue = null;
                        OnPropertyChanged("MinValue");
                    }
                }
            }
        }
        /// <summary>
        /// 范围终点
        /// </summary>
        [AutoViewProperty(DisplayName = "范围终点")]
        public string MaxValue_Str
        {
            // Same text handling, applied to the range end.
            get { return this.MaxValue == null ? "N/A" : $"{this.MaxValue}"; }
            set
            {
                if (double.TryParse(value, out double d))
                {
                    if (this._MaxValue != d)
                    {
                        this.MaxValue = d;
                        OnPropertyChanged("MaxValue");
                    }
                }
                else
                {
                    if (this._MaxValue != null)
                    {
                        this.MaxValue = null;
                        OnPropertyChanged("MaxValue");
                    }
                }
            }
        }
        double? _MinValue;
        public double? MinValue
        {
            // Range bounds are visible only under 范围表.
            get { return this.DictionaryType != DictionaryType.范围表 ? null : this._MinValue; }
            set
            {
                if (value != this._MinValue)
                {
                    this._MinValue = value;
                    this.OnPropertyChanged("MinValue");
                }
            }
        }
        double? _MaxValue;
        public double? MaxValue
        {
            get { return this.DictionaryType != DictionaryType.范围表 ? null : this._MaxValue; }
            set
            {
                if (value != this._MaxValue)
                {
                    this._MaxValue = value;
                    this.OnPropertyChanged("MaxValue");
                }
            }
        }


        string _Value;
        /// <summary>
        /// 字典值
        /// </summary>
        [AutoViewProperty(DisplayName = "字典Value")]
        public string Value
        {
            get { return this._Value; }
            set
            {
                if (value != this._Value)
                {
                    this._Value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        string _Remark;
        /// <summary>
        /// 备注
        /// </summary>
        [AutoViewProperty(DisplayName = "备注")]
        public string Remark
        {
            get { return this._Remark; }
            set
            {
                if (value != this._Remark)
                {
                    this._Remark = value;
                    this.OnPropertyChanged("Remark");
                }
            }
        }

        /// <summary>
        /// Maps display text to the two DictionaryType values offered here.
        /// </summary>
        Dictionary<string, DictionaryType> _DictionaryTypeSource = new Dictionary<string, DictionaryType>()
        {
            {"值表",DictionaryType.ValueTable },
            {"范围表",DictionaryType.范围表 },
        };
        public Dictionary<string, DictionaryType> DictionaryTypeSource
        {
            get { return this._DictionaryTypeSource; }
            set
            {
                if (value != this._DictionaryTypeSource)
                {
                    this._DictionaryTypeSource = value;
                    this.OnPropertyChanged("DictionaryTypeSource");
                }
            }
        }
        /// <summary>
        /// Reads through the filtered getters, so only the fields active for the current type reach
        /// the DictionaryItem; for example, a 范围表 entry with a stale key of 5 produces Key null. ID
        /// is not copied.
        /// </summary>
        public static explicit operator DictionaryItem(DictionaryItemViewModel viewModel)
        {
            return new DictionaryItem
            {
                DictionaryName = viewModel.DictionaryName,
                DictionaryType = viewModel.DictionaryType,
                IsEnable = viewModel.IsEnable,
                Key = viewModel.Key,
                Value = viewModel.Value,
                MaxValue = viewModel.MaxValue,
                MinValue = viewModel.MinValue,
                Remark = viewModel.Remark
            };
        }

        public static DictionaryItemViewModel Create(DictionaryItem dictionaryItem)
        {
            var item = new DictionaryItemViewModel();
            item.Restore(dictionaryItem);
            return item;
        }
        /// <summary>
        /// A null item leaves the view model untouched, so Create then returns a blank entry.
        /// </summary>
        public void Restore(DictionaryItem dictionaryItem)
        {
            if (dictionaryItem == null)
                return;
            this.DictionaryName = dictionaryItem.DictionaryName;
            this.DictionaryType = dictionaryItem.DictionaryType;
            this.IsEnable = dictionaryItem.IsEnable;
            // The setters write the backing fields whatever the type, so every stored value is
            // kept and the getters filter them later.
            this.Key = dictionaryItem.Key;
            this.Value = dictionaryItem.Value;
            this.MaxValue = dictionaryItem.MaxValue;
            this.MinValue = dictionaryItem.MinValue;
            this.Remark = dictionaryItem.Remark;
            this.ID = dictionaryItem.ID;

            // The flags are cleared last, so the loaded entry counts as existing and unedited.
            this.IsNewItem = false;
            this.IsModified = false;

        }

    }
}
