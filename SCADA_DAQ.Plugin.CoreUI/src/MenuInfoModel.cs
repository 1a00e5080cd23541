/*
 * Holds one menu entry as a bindable record. Each property keeps a private backing field, and its
 * setter stores a new value and calls OnPropertyChanged with the property's name only when that
 * value differs from the stored one, so an assignment that changes nothing raises no event. Eight
 * properties carry Column attributes naming a storage column, and several carry AutoViewProperty
 * attributes giving a display label, a DisplayIndex and an icon name. The other properties carry
 * no such mapping and hold related data, such as the parent's name and show order, flags for how
 * the entry opens, access values and the Type behind the menu.
 */
using MahApps.Metro.IconPacks;
using SCADA.CommonLib;
using System;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.CoreUI
{
    /// <summary>
    /// OnPropertyChanged comes from the ObservableObject base class, and every setter here routes
    /// through it except the one on Action.
    /// </summary>
    public class MenuInfoModel : ObservableObject
    {
        private string _LanguageKey; 
        /// <summary>
        /// Shares DisplayIndex 1 with MenuName. The icon name here is a plain string, so the
        /// compiler does not check it, unlike the nameof forms used for Remark and DefaultAccess.
        /// </summary>
        [AutoViewProperty("多语言Key", DisplayIndex = 1,Icon = "RemixIcon.EnglishInput")]
        [Column("LanguageKey_Str")]
        public string LanguageKey
        {
            get { return _LanguageKey; }
            set {
                // String != compares content, so assigning equal text raises nothing. Null and
                // empty count as different, so going from null to "" still raises a change.
                if (value != _LanguageKey)
                {
                    _LanguageKey = value;
                    // The name is a literal, so renaming the property without changing this text
                    // leaves listeners watching the old name.
                    OnPropertyChanged("LanguageKey");
                }
                }
        }


        private string _MenuID;
        [Column("MenuID_Str")]
        public string MenuID
        {
            get { return _MenuID; }
            set {
                if (value != _MenuID)
                {
                    _MenuID = value;
                    OnPropertyChanged("MenuID");
                }
            }
        }

        private string _MenuName;
        /// <summary>
        /// Required makes this the one mandatory field. DataAnnotations validation rejects null
        /// and, by default, empty or whitespace-only text.
        /// </summary>
        [Column("MenuName_Str")]
        [AutoViewProperty("菜单名称", DisplayIndex = 1,Icon = "FormTextbox")]
        [Required]
        public string MenuName
        {
            get { return _MenuName; }
            set {
                if (value != _MenuName)
                {
                    _MenuName = value;
                    OnPropertyChanged("MenuName");
                }
            }
        }

        private string _ParentMenu;
        /// <summary>
        /// The column name shows that this holds the parent's ID, while ParentMenuName further down
        /// holds a separate name value. StringType.ComboBox asks for a combo-box editor instead of
        /// a text box.
        /// </summary>
        [Column("ParentMenuID_Str")]
        [AutoViewProperty("父菜单", DisplayIndex = 2, StringType = StringType.ComboBox,Icon = "Menu")]
        public string ParentMenu
        {
            get { return _ParentMenu; }
            set {
                if (value != _ParentMenu)
                {
                    _ParentMenu = value;
                    OnPropertyChanged("ParentMenu");
                }
            }
        }

      
        private string _ActionName;
        [Column("ActionName_Str")]
        [AutoViewProperty("菜单动作", DisplayIndex = 3,Icon = "GestureDoubleTap")]
        public string ActionName
        {
            get { return _ActionName; }
            set {
                if (value != _ActionName)
                {
                    _ActionName = value;
                    OnPropertyChanged("ActionName");
                }
            }
        }

        private string _ActionParameter;
        /// <summary>
        /// The stored column is Parameter_Str, so the column name differs from the property name.
        /// </summary>
        [Column("Parameter_Str")]
        [AutoViewProperty("参数", DisplayIndex = 4,Icon = "ApplicationParenthesesOutline")]
        public string ActionParameter
        {
            get { return _ActionParameter; }
            set {
                if (value != _ActionParameter)
                {
                    _ActionParameter = value;
                    OnPropertyChanged("ActionParameter");
                }
            }
        }

        private string _Remark;
        /// <summary>
        /// nameof yields the plain text "MapMarkerRadiusOutline" but stops compiling if that
        /// PackIconMaterialKind member disappears, which is why MahApps.Metro.IconPacks is
        /// imported.
        /// </summary>
        [Column("Remark_Str")]
        [AutoViewProperty("备注",DisplayIndex =5,Icon =nameof(PackIconMaterialKind.MapMarkerRadiusOutline))]
        public string Remark
        {
            get { return _Remark; }
            set { 
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged("Remark");
                }
            }
        }

        /// <summary>
        /// This property has an editor label but no Column attribute, and it shares DisplayIndex 5
        /// with Remark. The long AccessType further down is a separate field and is not kept in
        /// step with it.
        /// </summary>
        private AccessTypes _DefaultAccess;
        [AutoViewProperty("默认权限", DisplayIndex = 5, Icon = nameof(PackIconMaterialKind.EyeOutline))]
        public AccessTypes DefaultAccess
        {
            get { return _DefaultAccess; }
            set
            {
                // Enum values compare by their underlying number.
                if (value != _DefaultAccess)
                {
                    _DefaultAccess = value;
                    OnPropertyChanged("DefaultAccess");
                }
            }
        }

        private string _RoleParameter;
        public string RoleParameter
        {
            get { return _RoleParameter; }
            set { 
                if (value != _RoleParameter)
                {
                    _RoleParameter = value;
                    OnPropertyChanged("RoleParameter");
                }
            }
        }

        /// <summary>
        /// Like ResidenceTime and ShowOrder, this int starts at 0 until it is assigned, and
        /// assigning 0 first raises no event.
        /// </summary>
        private int _OrgID_Int;
        public int OrgID_Int
        {
            get { return _OrgID_Int; }
            set { 
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;
                    OnPropertyChanged("OrgID_Int");
                }
            }
        }



        private string _CreateUser_Str;
        public string CreateUser_Str
        {
            get { return _CreateUser_Str; }
            set {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;
                    OnPropertyChanged("CreateUser_Str");
                }
            }
        }


        private int _ResidenceTime;
        public int ResidenceTime
        {
            get { return _ResidenceTime; }
            set { 
                if (value != _ResidenceTime)
                {
                    _ResidenceTime = value;
                    OnPropertyChanged("ResidenceTime");
                }
            }
        }


        private object _Icon;
        /// <summary>
        /// JsonIgnore makes Newtonsoft.Json skip this member both when writing and when reading, so
        /// the icon object does not survive a JSON round trip and has to be assigned again after
        /// loading.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object Icon
        {
            get
            {
                return _Icon;
            }
            set
            {
                // On object, != is a reference comparison. A new instance with equal content still
                // raises a change, and two boxings of the same value count as different.
                if (value != _Icon)
                {
                    _Icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }


        private long _AccessType;
        public long AccessType
        {
            get { return _AccessType; }
            set { 
                if (value != _AccessType)
                {
                    _AccessType = value;
                    OnPropertyChanged("AccessType");
                }
            }
        }

        private int _ParentMenuShowOrder;
        public int ParentMenuShowOrder
        {
            get { return _ParentMenuShowOrder; }
            set {
                if (value != _ParentMenuShowOrder)
                {
                    _ParentMenuShowOrder = value;
                    OnPropertyChanged("ParentMenuShowOrder");
                }
            }
        }

        private int _ShowOrder;
        /// <summary>
        /// ShowOrder has a column, while ParentMenuShowOrder above has none.
        /// </summary>
        [Column("ShowOrder_Int")]
        public int ShowOrder
        {
            get { return _ShowOrder; }
            set { 
                if (value != _ShowOrder)
                {
                    _ShowOrder = value;
                    OnPropertyChanged("ShowOrder");
                }
            }
        }


        private string _ParentMenuName;
        public string ParentMenuName
        {
            get { return _ParentMenuName; }
            set { 
                // The same change check as in the other string setters, so assigning the name a
                // parent already has raises nothing.
                if (value!= _ParentMenuName)
                {
                    _ParentMenuName = value;
                    OnPropertyChanged("ParentMenuName");
                }
            }
        }

        /// <summary>
        /// Like the other bool flags below, this starts as false, so assigning false before any
        /// true raises no event.
        /// </summary>
        private bool _IsPop;
        public bool IsPop
        {
            get { return _IsPop; }
            set {
                if (value != _IsPop)
                {
                    _IsPop = value;
                    OnPropertyChanged("IsPop");
                }
            }
        }

        private bool _CanClose;
        public bool CanClose
        {
            get { return _CanClose; }
            set { 
                if (value != _CanClose)
                {
                    _CanClose = value;
                    OnPropertyChanged("CanClose");
                }
            }
        }

        private string _NameSpace;
        /// <summary>
        /// The backing field is spelled _NameSpace, but the event uses the property's name
        /// Namespace, which is the name listeners subscribe to.
        /// </summary>
        public string Namespace
        {
            get { return _NameSpace; }
            set { 
                if (value != _NameSpace)
                {
                    _NameSpace = value;
                    OnPropertyChanged("Namespace");
                }
            }
        }

        private string _ModelName;
        public string ModelName
        {
            get { return _ModelName; }
            set {
                if (value != _ModelName)
                {
                    _ModelName = value;
                    OnPropertyChanged("ModelName");
                }
            }
        }


        /// <summary>
        /// This auto-property raises no change notification, so assigning a new Type leaves
        /// listeners unaware of it. It is also the only member typed as System.Type.
        /// </summary>
        public Type Action { get; set; }

        private bool _IsActive;
        public bool IsActive
        {
            get { return _IsActive; }
            set { 
                if (value != _IsActive)
                {
                    _IsActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }


        private bool _IsFullScreen;
        public bool IsFullScreen
        {
            get { return _IsFullScreen; }
            set
            {
                if (value != _IsFullScreen)
                {
                    _IsFullScreen = value;
                    OnPropertyChanged("IsFullScreen");
                }
            }
        }


        private bool _AutoStart;
        public bool AutoStart
        {
            get { return _AutoStart; }
            set { 
                if (value != _AutoStart)
                {
                    _AutoStart = value;
                    OnPropertyChanged("AutoStart");
                }
            }
        }

        /// <summary>
        /// ModleName has its own field and event, independent of ModelName, so setting one leaves
        /// the other untouched.
        /// </summary>
        private string _ModleName;
        public string ModleName
        {
            get { return _ModleName; }
            set { 
                if (value!=_ModleName)
                {
                    _ModleName = value;
                    OnPropertyChanged("ModleName");
                }
            }
        }


        private bool _UnCloseWhenLogoff;
        public bool UnCloseWhenLogoff
        {
            get { return _UnCloseWhenLogoff; }
            set { 
                // The same change check as the other flags: setting the current value again is a
                // no-op and sends no notification.
                if (value != _UnCloseWhenLogoff)
                {
                    _UnCloseWhenLogoff = value;
                    OnPropertyChanged("UnCloseWhenLogoff");
                }
            }
        }
    }
}
