/*
 * Holds seven entity classes, each a set of private backing fields exposed through public
 * properties on an ObservableObject base. Every setter follows one pattern: it compares the
 * incoming value with the stored field, and only when they differ does it assign the field and
 * then call OnPropertyChanged with the property's name as a literal string. Nothing here
 * validates, converts or derives values. Related columns, such as a duration text and its numeric
 * twin or a start and end time, stay consistent only if callers set each one. The classes are
 * partial, so other declarations of the same classes may add members.
 */
using System;
using SCADA.CommonLib;

namespace DBModel
{
    /// <summary>
    /// 实体类Sys_Menu. 
    /// </summary>    
	public partial class Sys_Menu_Info : ObservableObject
	{
		#region Privates
		/// <summary>
		/// The backing fields start at the type defaults: 0 for numbers, null for strings, false
		/// for flags and DateTime.MinValue for times. Assigning one of those defaults to a fresh
		/// instance therefore changes nothing and makes no OnPropertyChanged call.
		/// </summary>
		private long _ID;
		private int _OrgID_Int;
		/// <summary>
		/// _ShowOrder_Int is a plain int with no range rule in this class. Negative values and ties
		/// with other records are stored as given, and nothing here sorts by it.
		/// </summary>
		private int _ShowOrder_Int;
		private string _MenuID_Str;
		private string _MenuName_Str;
		private string _LanguageKey_Str;
		/// <summary>
		/// _ParentMenuID_Str is an ordinary string. Nothing here checks that it matches any
		/// record's MenuID_Str, or that it differs from this record's own MenuID_Str.
		/// </summary>
		private string _ParentMenuID_Str;
		private string _ActionName_Str;
		private string _Parameter_Str;
		private string _CreateUser_Str;
		/// <summary>
		/// _CreateTime_Dt and _ModifyTime_Dt are independent fields. Changing any other property
		/// does not refresh _ModifyTime_Dt; callers must set it themselves.
		/// </summary>
		private DateTime _CreateTime_Dt;
		private DateTime _ModifyTime_Dt;
		private string _ModifyUser_Str;
		private string _Remark_Str;
		/// <summary>
		/// The four flags are stored separately and no combination is enforced; for example,
		/// IsActive_Bit may be true while IsEnable_Bit is false.
		/// </summary>
		private bool _IsEnable_Bit;
		private bool _IsActive_Bit;
		private bool _IsBaseMenu;
		private bool _IsPhantom_Bit;
		#endregion
		#region Properties
        /// <summary>
        /// Get Or Set ID
        /// </summary>
		public long ID
		{
            // The getter returns the field directly, with no lock and no lazy loading, so it reads
            // whatever the last successful set stored.
            get { return _ID; }
            set
            {
                // The guard runs before the store, so assigning the value already held, for
                // example 0 on a new instance, skips both the assignment and the OnPropertyChanged
                // call.
                if (value != _ID)
                {
                    // The field is assigned before OnPropertyChanged runs, so any code reacting to
                    // that call and reading ID through the getter sees the new value rather than
                    // the old one.
                    _ID = value;  
					// The property name is passed as a literal string. Renaming ID without editing
					// this string leaves the call naming a property that no longer exists.
					OnPropertyChanged("ID");
                }
            }
		}
        /// <summary>
        /// Get Or Set OrgID_Int
        /// </summary>
		public int OrgID_Int
		{
            get { return _OrgID_Int; }
            set
            {
                // Int comparison is by value. With the field at 7, setting 7 does nothing, while
                // setting 8 stores 8 and calls OnPropertyChanged with "OrgID_Int".
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;  
					OnPropertyChanged("OrgID_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set ShowOrder_Int
        /// </summary>
		public int ShowOrder_Int
		{
            get { return _ShowOrder_Int; }
            set
            {
                // Worked case: the field holds 3 and the caller sets 3, so the guard fails and
                // nothing happens. The caller then sets 4, so 4 is stored and "ShowOrder_Int" is
                // reported.
                if (value != _ShowOrder_Int)
                {
                    _ShowOrder_Int = value;  
					OnPropertyChanged("ShowOrder_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set MenuID_Str
        /// </summary>
		public string MenuID_Str
		{
            get { return _MenuID_Str; }
            set
            {
                // For two strings, != is the string operator, which compares contents ordinally.
                // Two separate "A" instances count as equal and make no call, while null and ""
                // count as different and do trigger one.
                if (value != _MenuID_Str)
                {
                    _MenuID_Str = value;  
					OnPropertyChanged("MenuID_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set MenuName_Str
        /// </summary>
		public string MenuName_Str
		{
            get { return _MenuName_Str; }
            set
            {
                // The comparison is case-sensitive and does no trimming, so changing "Main" to
                // "main" or to "Main " counts as a change and notifies.
                if (value != _MenuName_Str)
                {
                    _MenuName_Str = value;  
					OnPropertyChanged("MenuName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set LanguageKey_Str
        /// </summary>
		public string LanguageKey_Str
		{
            get { return _LanguageKey_Str; }
            set
            {
                // Any string, including empty or whitespace-only text, is accepted and stored
                // unchanged; no lookup of the key happens in this setter.
                if (value != _LanguageKey_Str)
                {
                    _LanguageKey_Str = value;  
					OnPropertyChanged("LanguageKey_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ParentMenuID_Str
        /// </summary>
		public string ParentMenuID_Str
		{
            get { return _ParentMenuID_Str; }
            set
            {
                // Null to null is not a change, so clearing an already cleared parent reference
                // makes no OnPropertyChanged call.
                if (value != _ParentMenuID_Str)
                {
                    _ParentMenuID_Str = value;  
					OnPropertyChanged("ParentMenuID_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ActionName_Str
        /// </summary>
		public string ActionName_Str
		{
            get { return _ActionName_Str; }
            set
            {
                // Same ordinal content comparison as the other string setters; the action name is
                // stored as given, with no lookup or validation.
                if (value != _ActionName_Str)
                {
                    _ActionName_Str = value;  
					OnPropertyChanged("ActionName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Parameter_Str
        /// </summary>
		public string Parameter_Str
		{
            get { return _Parameter_Str; }
            set
            {
                // The parameter text is stored as given. Nothing here parses or checks its format,
                // so a malformed value is only noticed by whatever reads it later.
                if (value != _Parameter_Str)
                {
                    _Parameter_Str = value;  
					OnPropertyChanged("Parameter_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateUser_Str
        /// </summary>
		public string CreateUser_Str
		{
            get { return _CreateUser_Str; }
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;  
					OnPropertyChanged("CreateUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateTime_Dt
        /// </summary>
		public DateTime CreateTime_Dt
		{
            get { return _CreateTime_Dt; }
            set
            {
                // For DateTime, != compares only Ticks and ignores Kind. A value with the same
                // ticks but a different Kind, such as UTC versus Local, counts as unchanged: the
                // field keeps its old Kind and no call is made.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;  
					OnPropertyChanged("CreateTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyTime_Dt
        /// </summary>
		public DateTime ModifyTime_Dt
		{
            get { return _ModifyTime_Dt; }
            set
            {
                // This setter uses the same tick-only comparison. On a new instance the field is
                // DateTime.MinValue, so assigning DateTime.MinValue is skipped, while any later
                // time is stored and reported.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;  
					OnPropertyChanged("ModifyTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyUser_Str
        /// </summary>
		public string ModifyUser_Str
		{
            get { return _ModifyUser_Str; }
            set
            {
                // The modifying user text is stored independently of ModifyTime_Dt; setting one
                // never updates the other.
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;  
					OnPropertyChanged("ModifyUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Remark_Str
        /// </summary>
		public string Remark_Str
		{
            get { return _Remark_Str; }
            set
            {
                // The remark accepts any string, including null, and stores it without trimming or
                // any length check.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;  
					OnPropertyChanged("Remark_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsEnable_Bit
        /// </summary>
		public bool IsEnable_Bit
		{
            get { return _IsEnable_Bit; }
            set
            {
                // A bool setter reports only a real flip, false to true or true to false. Setting
                // false on a new instance does nothing.
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;  
					OnPropertyChanged("IsEnable_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsActive_Bit
        /// </summary>
		public bool IsActive_Bit
		{
            get { return _IsActive_Bit; }
            set
            {
                if (value != _IsActive_Bit)
                {
                    _IsActive_Bit = value;  
					OnPropertyChanged("IsActive_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsBaseMenu
        /// </summary>
		public bool IsBaseMenu
		{
            get { return _IsBaseMenu; }
            set
            {
                // Unlike its neighbours, this name carries no suffix, and the literal passed to
                // OnPropertyChanged matches that exact spelling.
                if (value != _IsBaseMenu)
                {
                    _IsBaseMenu = value;  
					OnPropertyChanged("IsBaseMenu");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsPhantom_Bit
        /// </summary>
		public bool IsPhantom_Bit
		{
            get { return _IsPhantom_Bit; }
            set
            {
                // This setter follows the same flip-only rule as the other flags and is not tied
                // to IsActive_Bit or IsEnable_Bit.
                if (value != _IsPhantom_Bit)
                {
                    _IsPhantom_Bit = value;  
					OnPropertyChanged("IsPhantom_Bit");
                }
            }
		}
		#endregion
    }
    
    /// <summary>
    /// 实体类App_Onduty. 
    /// </summary>    
	public partial class App_Onduty : ObservableObject
	{
		#region Privates
		/// <summary>
		/// This class uses the same defaults and guard pattern as Sys_Menu_Info. Here only
		/// _Contact_Str is typed object rather than string, and that changes how its setter
		/// compares values.
		/// </summary>
		private long _ID;
		private int _OrgID_Int;
		/// <summary>
		/// _SubINV_Int is a plain int with no range rule; zero and negative values are stored as
		/// given.
		/// </summary>
		private int _SubINV_Int;
		private string _DutyPerson_Str;
		private string _Location_Str;
		private string _Post_Str;
		/// <summary>
		/// _Contact_Str can hold any object. The getter hands back the same reference that was
		/// stored, so if a caller later mutates a mutable object, what this record returns changes
		/// too, with no OnPropertyChanged call.
		/// </summary>
		private object _Contact_Str;
		private string _Responsibilities_Str;
		/// <summary>
		/// _HeadImage_Str is plain text with no format check; nothing here loads or verifies what
		/// it refers to.
		/// </summary>
		private string _HeadImage_Str;
		private string _ClassName_Str;
		private string _CreateUser_Str;
		private DateTime _CreateTime_Dt;
		private DateTime _ModifyTime_Dt;
		private string _ModifyUser_Str;
		private string _Remark_Str;
		#endregion
		#region Properties
        /// <summary>
        /// Get Or Set ID
        /// </summary>
		public long ID
		{
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;  
					OnPropertyChanged("ID");
                }
            }
		}
        /// <summary>
        /// Get Or Set OrgID_Int
        /// </summary>
		public int OrgID_Int
		{
            get { return _OrgID_Int; }
            set
            {
                // The organisation number is compared by value, so the guard passes only when the
                // int actually differs.
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;  
					OnPropertyChanged("OrgID_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set SubINV_Int
        /// </summary>
		public int SubINV_Int
		{
            get { return _SubINV_Int; }
            set
            {
                // The same int guard applies: assigning the current value does nothing, while any
                // different int, including a negative one, is stored and reported.
                if (value != _SubINV_Int)
                {
                    _SubINV_Int = value;  
					OnPropertyChanged("SubINV_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set DutyPerson_Str
        /// </summary>
		public string DutyPerson_Str
		{
            get { return _DutyPerson_Str; }
            set
            {
                // This setter uses ordinal, case-sensitive content comparison, so "Li" and "li"
                // are different values and the change notifies.
                if (value != _DutyPerson_Str)
                {
                    _DutyPerson_Str = value;  
					OnPropertyChanged("DutyPerson_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Location_Str
        /// </summary>
		public string Location_Str
		{
            get { return _Location_Str; }
            set
            {
                // The location text is compared and stored exactly as given, with no trimming.
                if (value != _Location_Str)
                {
                    _Location_Str = value;  
					OnPropertyChanged("Location_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Post_Str
        /// </summary>
		public string Post_Str
		{
            get { return _Post_Str; }
            set
            {
                // Any post text, including null, is accepted; null to null is not a change.
                if (value != _Post_Str)
                {
                    _Post_Str = value;  
					OnPropertyChanged("Post_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Contact_Str
        /// </summary>
		public object Contact_Str
		{
            get { return _Contact_Str; }
            set
            {
                // Both operands are typed object here, so != compares references. Two distinct
                // boxed 5s count as different and notify, the same instance does not, and two
                // separate string objects with equal text also count as different.
                if (value != _Contact_Str)
                {
                    // Only the reference is stored, not a copy, so the record shares the object
                    // with the caller.
                    _Contact_Str = value;  
					OnPropertyChanged("Contact_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Responsibilities_Str
        /// </summary>
		public string Responsibilities_Str
		{
            get { return _Responsibilities_Str; }
            set
            {
                // The responsibilities text is stored as given and no length limit is applied
                // here.
                if (value != _Responsibilities_Str)
                {
                    _Responsibilities_Str = value;  
					OnPropertyChanged("Responsibilities_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set HeadImage_Str
        /// </summary>
		public string HeadImage_Str
		{
            get { return _HeadImage_Str; }
            set
            {
                // Changing the text, even only its letter case, counts as a change and notifies,
                // because the comparison is ordinal.
                if (value != _HeadImage_Str)
                {
                    _HeadImage_Str = value;  
					OnPropertyChanged("HeadImage_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ClassName_Str
        /// </summary>
		public string ClassName_Str
		{
            get { return _ClassName_Str; }
            set
            {
                // The class name text is independent of the other fields here and is stored
                // unchecked.
                if (value != _ClassName_Str)
                {
                    _ClassName_Str = value;  
					OnPropertyChanged("ClassName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateUser_Str
        /// </summary>
		public string CreateUser_Str
		{
            get { return _CreateUser_Str; }
            set
            {
                // The creating user text is kept apart from CreateTime_Dt; the two setters never
                // update each other.
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;  
					OnPropertyChanged("CreateUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateTime_Dt
        /// </summary>
		public DateTime CreateTime_Dt
		{
            get { return _CreateTime_Dt; }
            set
            {
                // This setter uses the tick-only comparison, so a value differing from the field
                // only in Kind is ignored and the old Kind is kept.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;  
					OnPropertyChanged("CreateTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyTime_Dt
        /// </summary>
		public DateTime ModifyTime_Dt
		{
            get { return _ModifyTime_Dt; }
            set
            {
                // ModifyTime_Dt is not updated automatically by any other setter; callers must
                // assign it themselves after a change.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;  
					OnPropertyChanged("ModifyTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyUser_Str
        /// </summary>
		public string ModifyUser_Str
		{
            get { return _ModifyUser_Str; }
            set
            {
                // This setter uses the same ordinal content check as the other string setters;
                // null and "" count as different values.
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;  
					OnPropertyChanged("ModifyUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Remark_Str
        /// </summary>
		public string Remark_Str
		{
            get { return _Remark_Str; }
            set
            {
                // The remark is stored unchanged; a null remark differs from an empty one.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;  
					OnPropertyChanged("Remark_Str");
                }
            }
		}
		#endregion
    }
    
    /// <summary>
    /// 实体类App_LocalNodeManage. 
    /// </summary>    
	public partial class App_LocalNodeManage : ObservableObject
	{
		#region Privates
		/// <summary>
		/// Unlike most classes here, this one has no OrgID_Int and no create or modify user and
		/// time fields, so nothing in it records who changed a node or when.
		/// </summary>
		private long _ID;
		private bool _IsEnable_Bit;
		private string _NodeName_Str;
		/// <summary>
		/// _Host_Str is plain text. Nothing here resolves or validates it as a host name or
		/// address.
		/// </summary>
		private string _Host_Str;
		/// <summary>
		/// Both port fields are plain ints with no range check, so any int, including negatives or
		/// values above 65535, is stored as given.
		/// </summary>
		private int _ApiPort_Int;
		private int _MstscPort_Int;
		/// <summary>
		/// _NodeId_Str is a free string. The same property name appears in the alarm and
		/// device-state classes, but nothing here links or checks those values.
		/// </summary>
		private string _NodeId_Str;
		private string _ComputerTag_Str;
		private string _Remark_Str;
		#endregion
		#region Properties
        /// <summary>
        /// Get Or Set ID
        /// </summary>
		public long ID
		{
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;  
					OnPropertyChanged("ID");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsEnable_Bit
        /// </summary>
		public bool IsEnable_Bit
		{
            get { return _IsEnable_Bit; }
            set
            {
                // Enabling or disabling a node reports only an actual flip of the flag.
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;  
					OnPropertyChanged("IsEnable_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set NodeName_Str
        /// </summary>
		public string NodeName_Str
		{
            get { return _NodeName_Str; }
            set
            {
                // The node name is compared ordinally, and no uniqueness across nodes is enforced
                // in this class.
                if (value != _NodeName_Str)
                {
                    _NodeName_Str = value;  
					OnPropertyChanged("NodeName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Host_Str
        /// </summary>
		public string Host_Str
		{
            get { return _Host_Str; }
            set
            {
                // The host text is compared exactly, so "Host" and "host" are different and
                // setting one over the other notifies.
                if (value != _Host_Str)
                {
                    _Host_Str = value;  
					OnPropertyChanged("Host_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ApiPort_Int
        /// </summary>
		public int ApiPort_Int
		{
            get { return _ApiPort_Int; }
            set
            {
                // Worked case: the field holds 0, and assigning -1 or 70000 passes the guard, is
                // stored and calls OnPropertyChanged with "ApiPort_Int".
                if (value != _ApiPort_Int)
                {
                    _ApiPort_Int = value;  
					OnPropertyChanged("ApiPort_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set MstscPort_Int
        /// </summary>
		public int MstscPort_Int
		{
            get { return _MstscPort_Int; }
            set
            {
                // The same unchecked int guard applies here, so this port may equal ApiPort_Int;
                // nothing compares the two.
                if (value != _MstscPort_Int)
                {
                    _MstscPort_Int = value;  
					OnPropertyChanged("MstscPort_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set NodeId_Str
        /// </summary>
		public string NodeId_Str
		{
            get { return _NodeId_Str; }
            set
            {
                // Null to null is no change, but null to "" is a change and notifies.
                if (value != _NodeId_Str)
                {
                    _NodeId_Str = value;  
					OnPropertyChanged("NodeId_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ComputerTag_Str
        /// </summary>
		public string ComputerTag_Str
		{
            get { return _ComputerTag_Str; }
            set
            {
                // The tag text is stored as given, with no trimming and no case folding.
                if (value != _ComputerTag_Str)
                {
                    _ComputerTag_Str = value;  
					OnPropertyChanged("ComputerTag_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Remark_Str
        /// </summary>
		public string Remark_Str
		{
            get { return _Remark_Str; }
            set
            {
                // The remark accepts any string and is independent of every other field.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;  
					OnPropertyChanged("Remark_Str");
                }
            }
		}
		#endregion
    }
    
    /// <summary>
    /// 实体类Sys_User_RoleMenu. 
    /// </summary>    
	public partial class Sys_User_RoleMenu : ObservableObject
	{
		#region Privates
		/// <summary>
		/// This class pairs a role string with a menu string and adds many display flags. Each flag
		/// is stored independently, and no combination, such as IsPop_Bit with IsFullScreen_Bit, is
		/// checked.
		/// </summary>
		private long _ID;
		private int _OrgID_Int;
		/// <summary>
		/// _RoleID_Str and _MenuID_Str are free strings. Nothing here prevents two records from
		/// carrying the same pair.
		/// </summary>
		private string _RoleID_Str;
		private string _MenuID_Str;
		/// <summary>
		/// _AccessType_Int is a bare int whose codes are not defined in this class; any int is
		/// stored.
		/// </summary>
		private int _AccessType_Int;
		private DateTime _CreateTime_Dt;
		private string _CreateUser_Str;
		private DateTime _ModifyTime_Dt;
		private string _ModifyUser_Str;
		/// <summary>
		/// _RoleParameter_Str is stored as given and not parsed here.
		/// </summary>
		private string _RoleParameter_Str;
		private string _Remark_Str;
		private bool _IsEnable_Bit;
		private bool _IsActive_Bit;
		private bool _IsPhantom_Bit;
		private bool _IsPop_Bit;
		private bool _IsFullScreen_Bit;
		private bool _CanClose_Bit;
		private bool _AutoStart_Bit;
		private bool _UnCloseWhenLogoff_Bit;
		/// <summary>
		/// _ResidenceTime_Int has no unit or range in this class, so 0 and negative values are
		/// stored unchanged.
		/// </summary>
		private int _ResidenceTime_Int;
		#endregion
		#region Properties
        /// <summary>
        /// Get Or Set ID
        /// </summary>
		public long ID
		{
            get { return _ID; }
            set
            {
                // This setter follows the usual guard: 0 on a fresh instance is skipped, while any
                // other long is stored and reported.
                if (value != _ID)
                {
                    _ID = value;  
					OnPropertyChanged("ID");
                }
            }
		}
        /// <summary>
        /// Get Or Set OrgID_Int
        /// </summary>
		public int OrgID_Int
		{
            get { return _OrgID_Int; }
            set
            {
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;  
					OnPropertyChanged("OrgID_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set RoleID_Str
        /// </summary>
		public string RoleID_Str
		{
            get { return _RoleID_Str; }
            set
            {
                // The role text is compared ordinally and case-sensitively before it is stored.
                if (value != _RoleID_Str)
                {
                    _RoleID_Str = value;  
					OnPropertyChanged("RoleID_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set MenuID_Str
        /// </summary>
		public string MenuID_Str
		{
            get { return _MenuID_Str; }
            set
            {
                // The menu text is compared the same way; a value differing only by case or
                // trailing space counts as a change.
                if (value != _MenuID_Str)
                {
                    _MenuID_Str = value;  
					OnPropertyChanged("MenuID_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set AccessType_Int
        /// </summary>
		public int AccessType_Int
		{
            get { return _AccessType_Int; }
            set
            {
                // Worked case: the field holds 1 and the caller sets 2, so 2 is stored and
                // "AccessType_Int" is reported. Setting 2 again does nothing.
                if (value != _AccessType_Int)
                {
                    _AccessType_Int = value;  
					OnPropertyChanged("AccessType_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateTime_Dt
        /// </summary>
		public DateTime CreateTime_Dt
		{
            get { return _CreateTime_Dt; }
            set
            {
                // This setter uses the tick-only DateTime comparison, so a Kind-only difference is
                // dropped.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;  
					OnPropertyChanged("CreateTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateUser_Str
        /// </summary>
		public string CreateUser_Str
		{
            get { return _CreateUser_Str; }
            set
            {
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;  
					OnPropertyChanged("CreateUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyTime_Dt
        /// </summary>
		public DateTime ModifyTime_Dt
		{
            get { return _ModifyTime_Dt; }
            set
            {
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;  
					OnPropertyChanged("ModifyTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyUser_Str
        /// </summary>
		public string ModifyUser_Str
		{
            get { return _ModifyUser_Str; }
            set
            {
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;  
					OnPropertyChanged("ModifyUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set RoleParameter_Str
        /// </summary>
		public string RoleParameter_Str
		{
            get { return _RoleParameter_Str; }
            set
            {
                // The parameter text is stored as given, and null versus "" counts as a change.
                if (value != _RoleParameter_Str)
                {
                    _RoleParameter_Str = value;  
					OnPropertyChanged("RoleParameter_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Remark_Str
        /// </summary>
		public string Remark_Str
		{
            get { return _Remark_Str; }
            set
            {
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;  
					OnPropertyChanged("Remark_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsEnable_Bit
        /// </summary>
		public bool IsEnable_Bit
		{
            get { return _IsEnable_Bit; }
            set
            {
                // Every flag setter in this class reports only a flip; repeated assignments of the
                // same bool are silent.
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;  
					OnPropertyChanged("IsEnable_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsActive_Bit
        /// </summary>
		public bool IsActive_Bit
		{
            get { return _IsActive_Bit; }
            set
            {
                if (value != _IsActive_Bit)
                {
                    _IsActive_Bit = value;  
					OnPropertyChanged("IsActive_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsPhantom_Bit
        /// </summary>
		public bool IsPhantom_Bit
		{
            get { return _IsPhantom_Bit; }
            set
            {
                if (value != _IsPhantom_Bit)
                {
                    _IsPhantom_Bit = value;  
					OnPropertyChanged("IsPhantom_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsPop_Bit
        /// </summary>
		public bool IsPop_Bit
		{
            get { return _IsPop_Bit; }
            set
            {
                // This flag is independent of IsFullScreen_Bit; setting one never alters the
                // other.
                if (value != _IsPop_Bit)
                {
                    _IsPop_Bit = value;  
					OnPropertyChanged("IsPop_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsFullScreen_Bit
        /// </summary>
		public bool IsFullScreen_Bit
		{
            get { return _IsFullScreen_Bit; }
            set
            {
                // The full-screen flag is stored as given and never checked against IsPop_Bit.
                if (value != _IsFullScreen_Bit)
                {
                    _IsFullScreen_Bit = value;  
					OnPropertyChanged("IsFullScreen_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set CanClose_Bit
        /// </summary>
		public bool CanClose_Bit
		{
            get { return _CanClose_Bit; }
            set
            {
                // The close flag is not tied to UnCloseWhenLogoff_Bit; both may be true or both
                // false.
                if (value != _CanClose_Bit)
                {
                    _CanClose_Bit = value;  
					OnPropertyChanged("CanClose_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set AutoStart_Bit
        /// </summary>
		public bool AutoStart_Bit
		{
            get { return _AutoStart_Bit; }
            set
            {
                // The auto-start flag is stored without any dependency on IsEnable_Bit or
                // IsActive_Bit.
                if (value != _AutoStart_Bit)
                {
                    _AutoStart_Bit = value;  
					OnPropertyChanged("AutoStart_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set UnCloseWhenLogoff_Bit
        /// </summary>
		public bool UnCloseWhenLogoff_Bit
		{
            get { return _UnCloseWhenLogoff_Bit; }
            set
            {
                // The flag is stored with no cross-check against CanClose_Bit.
                if (value != _UnCloseWhenLogoff_Bit)
                {
                    _UnCloseWhenLogoff_Bit = value;  
					OnPropertyChanged("UnCloseWhenLogoff_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set ResidenceTime_Int
        /// </summary>
		public int ResidenceTime_Int
		{
            get { return _ResidenceTime_Int; }
            set
            {
                // Worked case: the field holds 0 and the caller sets -5, so the guard passes and
                // -5 is stored and reported. The setter does no range check.
                if (value != _ResidenceTime_Int)
                {
                    _ResidenceTime_Int = value;  
					OnPropertyChanged("ResidenceTime_Int");
                }
            }
		}
		#endregion
    }
    
    /// <summary>
    /// 实体类Base_AlarmLog. 
    /// </summary>    
	public partial class Base_AlarmLog : ObservableObject
	{
		#region Privates
		/// <summary>
		/// This class holds an alarm record with trigger and recovery times, two duration fields
		/// and a closed flag. None of them is derived from another here, so callers keep them
		/// consistent.
		/// </summary>
		private long _ID;
		private int _OrgID_Int;
		private string _NodeId_Str;
		private string _AlarmType_Str;
		private string _AlarmId_Str;
		private string _Device_Str;
		private string _TagName_Str;
		private string _RegName_Str;
		private string _AlarmCode_Str;
		private string _Helper_Str;
		private string _Remark_Str;
		/// <summary>
		/// Both times default to DateTime.MinValue. The recovery time stays at that value until it
		/// is assigned, and nothing here checks that it falls after the trigger time.
		/// </summary>
		private DateTime _TriggedTime_Dt;
		private DateTime _RecoverTime_Dt;
		/// <summary>
		/// _Duration_Str and _Duration_Int are separate copies. Setting one never updates the
		/// other, and neither is computed from the two times.
		/// </summary>
		private string _Duration_Str;
		private long _Duration_Int;
		/// <summary>
		/// _IsClosed_Bit is independent of _RecoverTime_Dt; setting a recovery time does not close
		/// the record.
		/// </summary>
		private bool _IsClosed_Bit;
		private string _CreateUser_Str;
		private DateTime _CreateTime_Dt;
		private DateTime _ModifyTime_Dt;
		private string _ModifyUser_Str;
		#endregion
		#region Properties
        /// <summary>
        /// Get Or Set ID
        /// </summary>
		public long ID
		{
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;  
					OnPropertyChanged("ID");
                }
            }
		}
        /// <summary>
        /// Get Or Set OrgID_Int
        /// </summary>
		public int OrgID_Int
		{
            get { return _OrgID_Int; }
            set
            {
                // The organisation int uses the same value guard as the other numbers.
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;  
					OnPropertyChanged("OrgID_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set NodeId_Str
        /// </summary>
		public string NodeId_Str
		{
            get { return _NodeId_Str; }
            set
            {
                // The node text is compared ordinally, and no node record is looked up here.
                if (value != _NodeId_Str)
                {
                    _NodeId_Str = value;  
					OnPropertyChanged("NodeId_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set AlarmType_Str
        /// </summary>
		public string AlarmType_Str
		{
            get { return _AlarmType_Str; }
            set
            {
                // The alarm type is a free string; no allowed set of values is enforced.
                if (value != _AlarmType_Str)
                {
                    _AlarmType_Str = value;  
					OnPropertyChanged("AlarmType_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set AlarmId_Str
        /// </summary>
		public string AlarmId_Str
		{
            get { return _AlarmId_Str; }
            set
            {
                // Equal text with a different letter case counts as a different alarm id and
                // notifies.
                if (value != _AlarmId_Str)
                {
                    _AlarmId_Str = value;  
					OnPropertyChanged("AlarmId_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Device_Str
        /// </summary>
		public string Device_Str
		{
            get { return _Device_Str; }
            set
            {
                // The device text is stored as given.
                if (value != _Device_Str)
                {
                    _Device_Str = value;  
					OnPropertyChanged("Device_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set TagName_Str
        /// </summary>
		public string TagName_Str
		{
            get { return _TagName_Str; }
            set
            {
                // The tag name is compared ordinally and stored unchanged.
                if (value != _TagName_Str)
                {
                    _TagName_Str = value;  
					OnPropertyChanged("TagName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set RegName_Str
        /// </summary>
		public string RegName_Str
		{
            get { return _RegName_Str; }
            set
            {
                // The register name is independent of TagName_Str; the two setters never touch
                // each other.
                if (value != _RegName_Str)
                {
                    _RegName_Str = value;  
					OnPropertyChanged("RegName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set AlarmCode_Str
        /// </summary>
		public string AlarmCode_Str
		{
            get { return _AlarmCode_Str; }
            set
            {
                // The alarm code is text, not a number, so "01" and "1" are different values.
                if (value != _AlarmCode_Str)
                {
                    _AlarmCode_Str = value;  
					OnPropertyChanged("AlarmCode_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Helper_Str
        /// </summary>
		public string Helper_Str
		{
            get { return _Helper_Str; }
            set
            {
                // The helper text is stored as given, with no length check.
                if (value != _Helper_Str)
                {
                    _Helper_Str = value;  
					OnPropertyChanged("Helper_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Remark_Str
        /// </summary>
		public string Remark_Str
		{
            get { return _Remark_Str; }
            set
            {
                // The remark accepts null or any string.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;  
					OnPropertyChanged("Remark_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set TriggedTime_Dt
        /// </summary>
		public DateTime TriggedTime_Dt
		{
            get { return _TriggedTime_Dt; }
            set
            {
                // This setter uses the tick-only comparison, so a trigger time that differs only
                // in Kind is not stored.
                if (value != _TriggedTime_Dt)
                {
                    _TriggedTime_Dt = value;  
					OnPropertyChanged("TriggedTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set RecoverTime_Dt
        /// </summary>
		public DateTime RecoverTime_Dt
		{
            get { return _RecoverTime_Dt; }
            set
            {
                // A recovery time earlier than TriggedTime_Dt passes this guard and is stored; no
                // ordering rule exists here.
                if (value != _RecoverTime_Dt)
                {
                    _RecoverTime_Dt = value;  
					OnPropertyChanged("RecoverTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set Duration_Str
        /// </summary>
		public string Duration_Str
		{
            get { return _Duration_Str; }
            set
            {
                // The text duration changes alone; Duration_Int keeps its previous value.
                if (value != _Duration_Str)
                {
                    _Duration_Str = value;  
					OnPropertyChanged("Duration_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Duration_Int
        /// </summary>
		public long Duration_Int
		{
            get { return _Duration_Int; }
            set
            {
                // Long comparison is by value. With the field at 90, setting 90 does nothing,
                // while setting 91 stores it and reports "Duration_Int".
                if (value != _Duration_Int)
                {
                    _Duration_Int = value;  
					OnPropertyChanged("Duration_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsClosed_Bit
        /// </summary>
		public bool IsClosed_Bit
		{
            get { return _IsClosed_Bit; }
            set
            {
                // Closing or reopening reports only a real flip and does not alter RecoverTime_Dt.
                if (value != _IsClosed_Bit)
                {
                    _IsClosed_Bit = value;  
					OnPropertyChanged("IsClosed_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateUser_Str
        /// </summary>
		public string CreateUser_Str
		{
            get { return _CreateUser_Str; }
            set
            {
                // The creating user text is kept apart from CreateTime_Dt.
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;  
					OnPropertyChanged("CreateUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateTime_Dt
        /// </summary>
		public DateTime CreateTime_Dt
		{
            get { return _CreateTime_Dt; }
            set
            {
                // This setter uses the same tick-only DateTime comparison as the other time
                // setters.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;  
					OnPropertyChanged("CreateTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyTime_Dt
        /// </summary>
		public DateTime ModifyTime_Dt
		{
            get { return _ModifyTime_Dt; }
            set
            {
                // The modify time is not refreshed when other fields change.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;  
					OnPropertyChanged("ModifyTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyUser_Str
        /// </summary>
		public string ModifyUser_Str
		{
            get { return _ModifyUser_Str; }
            set
            {
                // The modifying user text is stored independently of ModifyTime_Dt.
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;  
					OnPropertyChanged("ModifyUser_Str");
                }
            }
		}
		#endregion
    }
    
    /// <summary>
    /// 实体类Base_DeviceStateResume. 
    /// </summary>    
	public partial class Base_DeviceStateResume : ObservableObject
	{
		#region Privates
		/// <summary>
		/// This class holds a device state record with start and end times, two duration fields and
		/// an open flag. As in Base_AlarmLog, none of these is computed from another here.
		/// </summary>
		private long _ID;
		private int _OrgID_Int;
		private string _NodeId_Str;
		private string _StateId_Str;
		private string _Device_Str;
		/// <summary>
		/// _StateCode_Int is a bare int whose meanings are not defined in this class.
		/// </summary>
		private int _StateCode_Int;
		private DateTime _StartTime_Dt;
		private DateTime _EndTime_Dt;
		private string _Duration_Str;
		private long _Duration_Int;
		/// <summary>
		/// _IsOpen_Bit is not derived from _EndTime_Dt; a record can have an end time and still be
		/// flagged open.
		/// </summary>
		private bool _IsOpen_Bit;
		private string _CreateUser_Str;
		private DateTime _CreateTime_Dt;
		private DateTime _ModifyTime_Dt;
		private string _ModifyUser_Str;
		private string _Remark_Str;
		#endregion
		#region Properties
        /// <summary>
        /// Get Or Set ID
        /// </summary>
		public long ID
		{
            get { return _ID; }
            set
            {
                if (value != _ID)
                {
                    _ID = value;  
					OnPropertyChanged("ID");
                }
            }
		}
        /// <summary>
        /// Get Or Set OrgID_Int
        /// </summary>
		public int OrgID_Int
		{
            get { return _OrgID_Int; }
            set
            {
                // This setter uses the usual int value guard.
                if (value != _OrgID_Int)
                {
                    _OrgID_Int = value;  
					OnPropertyChanged("OrgID_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set NodeId_Str
        /// </summary>
		public string NodeId_Str
		{
            get { return _NodeId_Str; }
            set
            {
                // The node text is compared ordinally and is not checked against any node list.
                if (value != _NodeId_Str)
                {
                    _NodeId_Str = value;  
					OnPropertyChanged("NodeId_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set StateId_Str
        /// </summary>
		public string StateId_Str
		{
            get { return _StateId_Str; }
            set
            {
                // The state id is free text, and duplicates across records are not prevented here.
                if (value != _StateId_Str)
                {
                    _StateId_Str = value;  
					OnPropertyChanged("StateId_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Device_Str
        /// </summary>
		public string Device_Str
		{
            get { return _Device_Str; }
            set
            {
                // The device text is stored as given.
                if (value != _Device_Str)
                {
                    _Device_Str = value;  
					OnPropertyChanged("Device_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set StateCode_Int
        /// </summary>
		public int StateCode_Int
		{
            get { return _StateCode_Int; }
            set
            {
                // Any int is accepted as a state code; setting the current code is silent.
                if (value != _StateCode_Int)
                {
                    _StateCode_Int = value;  
					OnPropertyChanged("StateCode_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set StartTime_Dt
        /// </summary>
		public DateTime StartTime_Dt
		{
            get { return _StartTime_Dt; }
            set
            {
                // Assigning a start time after EndTime_Dt is accepted; no ordering check exists.
                if (value != _StartTime_Dt)
                {
                    _StartTime_Dt = value;  
					OnPropertyChanged("StartTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set EndTime_Dt
        /// </summary>
		public DateTime EndTime_Dt
		{
            get { return _EndTime_Dt; }
            set
            {
                // An end time earlier than StartTime_Dt, or left at DateTime.MinValue, is stored
                // as given.
                if (value != _EndTime_Dt)
                {
                    _EndTime_Dt = value;  
					OnPropertyChanged("EndTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set Duration_Str
        /// </summary>
		public string Duration_Str
		{
            get { return _Duration_Str; }
            set
            {
                // Setting the text duration leaves Duration_Int unchanged.
                if (value != _Duration_Str)
                {
                    _Duration_Str = value;  
					OnPropertyChanged("Duration_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Duration_Int
        /// </summary>
		public long Duration_Int
		{
            get { return _Duration_Int; }
            set
            {
                // The numeric duration is not recomputed from the times; it holds whatever long
                // was last assigned.
                if (value != _Duration_Int)
                {
                    _Duration_Int = value;  
					OnPropertyChanged("Duration_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsOpen_Bit
        /// </summary>
		public bool IsOpen_Bit
		{
            get { return _IsOpen_Bit; }
            set
            {
                // The open flag notifies only on a flip and does not touch EndTime_Dt.
                if (value != _IsOpen_Bit)
                {
                    _IsOpen_Bit = value;  
					OnPropertyChanged("IsOpen_Bit");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateUser_Str
        /// </summary>
		public string CreateUser_Str
		{
            get { return _CreateUser_Str; }
            set
            {
                // This setter uses the usual ordinal string guard.
                if (value != _CreateUser_Str)
                {
                    _CreateUser_Str = value;  
					OnPropertyChanged("CreateUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set CreateTime_Dt
        /// </summary>
		public DateTime CreateTime_Dt
		{
            get { return _CreateTime_Dt; }
            set
            {
                // This setter uses the tick-only comparison, so the stored Kind is kept when only
                // the Kind differs.
                if (value != _CreateTime_Dt)
                {
                    _CreateTime_Dt = value;  
					OnPropertyChanged("CreateTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyTime_Dt
        /// </summary>
		public DateTime ModifyTime_Dt
		{
            get { return _ModifyTime_Dt; }
            set
            {
                // The modify time is set only by callers.
                if (value != _ModifyTime_Dt)
                {
                    _ModifyTime_Dt = value;  
					OnPropertyChanged("ModifyTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ModifyUser_Str
        /// </summary>
		public string ModifyUser_Str
		{
            get { return _ModifyUser_Str; }
            set
            {
                // null and "" count as different values and notify.
                if (value != _ModifyUser_Str)
                {
                    _ModifyUser_Str = value;  
					OnPropertyChanged("ModifyUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set Remark_Str
        /// </summary>
		public string Remark_Str
		{
            get { return _Remark_Str; }
            set
            {
                // The remark is stored unchanged.
                if (value != _Remark_Str)
                {
                    _Remark_Str = value;  
					OnPropertyChanged("Remark_Str");
                }
            }
		}
		#endregion
    }
    
    /// <summary>
    /// 实体类SVR_Inspection. 
    /// </summary>    
	public partial class SVR_Inspection : ObservableObject
	{
		#region Privates
		/// <summary>
        /// 巡检ID
        /// </summary>		
        private long _ID;
		/// <summary>
		/// This class has no OrgID_Int and no audit user fields. Its times are a DateTime plus an
		/// end time held as text, with no conversion between them.
		/// </summary>
		private string _TaskName_Str;
		private string _ServerName_Str;
		private string _ServerType_Str;
		private string _ServerUrl_Str;
		/// <summary>
		/// _NotifyUser_Str is a single string; nothing here splits it into several users or
		/// validates it.
		/// </summary>
		private string _NotifyUser_Str;
		private string _RelationRobot_Str;
		private string _InspectionParameter_Str;
		/// <summary>
		/// _InspectionResult_Int is a bare int with no defined codes in this class.
		/// </summary>
		private int _InspectionResult_Int;
		private string _InspectionReport_Str;
		private DateTime _InspectionTime_Dt;
		/// <summary>
		/// _ElapsedMilliseconds_Int is an int, so it holds at most 2,147,483,647. A larger count
		/// must be narrowed by the caller before assignment, and the setter does no range check.
		/// </summary>
		private int _ElapsedMilliseconds_Int;
		/// <summary>
		/// _EndTime_Str is text, not a DateTime, so it is compared ordinally and never parsed or
		/// checked against _InspectionTime_Dt.
		/// </summary>
		private string _EndTime_Str;
		private bool _IsEnable_Bit;
		#endregion
		#region Properties
        /// <summary>
        /// 巡检ID
        /// </summary>
		public long ID
		{
            get { return _ID; }
            set
            {
                // The existing inspection id follows the standard guard, so 0 on a new instance is
                // skipped.
                if (value != _ID)
                {
                    _ID = value;  
					OnPropertyChanged("ID");
                }
            }
		}
        /// <summary>
        /// Get Or Set TaskName_Str
        /// </summary>
		public string TaskName_Str
		{
            get { return _TaskName_Str; }
            set
            {
                // The task name is stored as given.
                if (value != _TaskName_Str)
                {
                    _TaskName_Str = value;  
					OnPropertyChanged("TaskName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ServerName_Str
        /// </summary>
		public string ServerName_Str
		{
            get { return _ServerName_Str; }
            set
            {
                // The server name is compared ordinally, so a case-only difference notifies.
                if (value != _ServerName_Str)
                {
                    _ServerName_Str = value;  
					OnPropertyChanged("ServerName_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ServerType_Str
        /// </summary>
		public string ServerType_Str
		{
            get { return _ServerType_Str; }
            set
            {
                // The server type is free text, and no allowed set of values is enforced.
                if (value != _ServerType_Str)
                {
                    _ServerType_Str = value;  
					OnPropertyChanged("ServerType_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set ServerUrl_Str
        /// </summary>
		public string ServerUrl_Str
		{
            get { return _ServerUrl_Str; }
            set
            {
                // The URL text is neither parsed nor validated; a malformed address is stored as
                // given.
                if (value != _ServerUrl_Str)
                {
                    _ServerUrl_Str = value;  
					OnPropertyChanged("ServerUrl_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set NotifyUser_Str
        /// </summary>
		public string NotifyUser_Str
		{
            get { return _NotifyUser_Str; }
            set
            {
                // The notify-user text is stored as given.
                if (value != _NotifyUser_Str)
                {
                    _NotifyUser_Str = value;  
					OnPropertyChanged("NotifyUser_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set RelationRobot_Str
        /// </summary>
		public string RelationRobot_Str
		{
            get { return _RelationRobot_Str; }
            set
            {
                // The robot text is independent of NotifyUser_Str.
                if (value != _RelationRobot_Str)
                {
                    _RelationRobot_Str = value;  
					OnPropertyChanged("RelationRobot_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set InspectionParameter_Str
        /// </summary>
		public string InspectionParameter_Str
		{
            get { return _InspectionParameter_Str; }
            set
            {
                // The parameter text is not parsed here.
                if (value != _InspectionParameter_Str)
                {
                    _InspectionParameter_Str = value;  
					OnPropertyChanged("InspectionParameter_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set InspectionResult_Int
        /// </summary>
		public int InspectionResult_Int
		{
            get { return _InspectionResult_Int; }
            set
            {
                // Worked case: the field holds 0 and the caller sets 1, so 1 is stored and
                // "InspectionResult_Int" is reported. Setting 1 again does nothing.
                if (value != _InspectionResult_Int)
                {
                    _InspectionResult_Int = value;  
					OnPropertyChanged("InspectionResult_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set InspectionReport_Str
        /// </summary>
		public string InspectionReport_Str
		{
            get { return _InspectionReport_Str; }
            set
            {
                // The report text may be of any length, and null differs from "".
                if (value != _InspectionReport_Str)
                {
                    _InspectionReport_Str = value;  
					OnPropertyChanged("InspectionReport_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set InspectionTime_Dt
        /// </summary>
		public DateTime InspectionTime_Dt
		{
            get { return _InspectionTime_Dt; }
            set
            {
                // This setter uses the tick-only DateTime comparison and does not update
                // EndTime_Str.
                if (value != _InspectionTime_Dt)
                {
                    _InspectionTime_Dt = value;  
					OnPropertyChanged("InspectionTime_Dt");
                }
            }
		}
        /// <summary>
        /// Get Or Set ElapsedMilliseconds_Int
        /// </summary>
		public int ElapsedMilliseconds_Int
		{
            get { return _ElapsedMilliseconds_Int; }
            set
            {
                // The elapsed count is stored as given, and negative values are accepted.
                if (value != _ElapsedMilliseconds_Int)
                {
                    _ElapsedMilliseconds_Int = value;  
					OnPropertyChanged("ElapsedMilliseconds_Int");
                }
            }
		}
        /// <summary>
        /// Get Or Set EndTime_Str
        /// </summary>
		public string EndTime_Str
		{
            get { return _EndTime_Str; }
            set
            {
                // The end time text changes alone; InspectionTime_Dt is left unchanged.
                if (value != _EndTime_Str)
                {
                    _EndTime_Str = value;  
					OnPropertyChanged("EndTime_Str");
                }
            }
		}
        /// <summary>
        /// Get Or Set IsEnable_Bit
        /// </summary>
		public bool IsEnable_Bit
		{
            get { return _IsEnable_Bit; }
            set
            {
                // The enable flag notifies only on a real flip and is not linked to any other
                // field in this class.
                if (value != _IsEnable_Bit)
                {
                    _IsEnable_Bit = value;  
					OnPropertyChanged("IsEnable_Bit");
                }
            }
		}
		#endregion
    }
}
