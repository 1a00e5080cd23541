using SCADA.CommonLib;

namespace SCADA_DAQ.Plugin.CoreUI.SystemApp.DutyManage
{
	/// <summary>
	/// One row of App_Onduty: a person on duty, shown by the duty screens and added through the
	/// query screen's "新增".
	/// </summary>
	[Table("App_Onduty")]
	public class OnDutyModel : ObservableObject
	{
		#region Properties
		private long _ID;
		private string _DutyPerson;
		private string _Post;
		private string _Contact;
		private string _Location;
		private string _Responsibilities;
		private string _ClassName;
		private string _Remark;

		public long ID
		{
			get { return _ID; }
			set { if (value != _ID) { _ID = value; OnPropertyChanged("ID"); } }
		}
		/// <summary>
		/// 值班人
		/// </summary>
		[AutoViewProperty("值班人", Icon = "Material.AccountCircleOutline")]
		[Column("DutyPerson_Str")]
		public string DutyPerson
		{
			get { return _DutyPerson; }
			set { if (value != _DutyPerson) { _DutyPerson = value; OnPropertyChanged("DutyPerson"); } }
		}
		/// <summary>
		/// 职务
		/// </summary>
		[AutoViewProperty("职务", Icon = "Material.AccountDetailsOutline")]
		[Column("Post_Str")]
		public string Post
		{
			get { return _Post; }
			set { if (value != _Post) { _Post = value; OnPropertyChanged("Post"); } }
		}
		/// <summary>
		/// 联系方式
		/// </summary>
		[AutoViewProperty("联系方式", Icon = "Material.Phone")]
		[Column("Contact_Str")]
		public string Contact
		{
			get { return _Contact; }
			set { if (value != _Contact) { _Contact = value; OnPropertyChanged("Contact"); } }
		}
		/// <summary>
		/// 位置
		/// </summary>
		[AutoViewProperty("位置", Icon = "Material.MapMarkerOutline")]
		[Column("Location_Str")]
		public string Location
		{
			get { return _Location; }
			set { if (value != _Location) { _Location = value; OnPropertyChanged("Location"); } }
		}
		/// <summary>
		/// 职责
		/// </summary>
		[AutoViewProperty("职责", Icon = "Material.ClipboardTextOutline")]
		[Column("Responsibilities_Str")]
		public string Responsibilities
		{
			get { return _Responsibilities; }
			set { if (value != _Responsibilities) { _Responsibilities = value; OnPropertyChanged("Responsibilities"); } }
		}
		/// <summary>
		/// 班次名称: 看板按当前班次过滤时与 Schedual.CurrentClasses.ClassesName 比较
		/// </summary>
		[AutoViewProperty("班次", Icon = "Material.ClockOutline")]
		[Column("ClassName_Str")]
		public string ClassName
		{
			get { return _ClassName; }
			set { if (value != _ClassName) { _ClassName = value; OnPropertyChanged("ClassName"); } }
		}
		/// <summary>
		/// 备注
		/// </summary>
		[AutoViewProperty("备注", Icon = "Material.CommentTextOutline")]
		[Column("Remark_Str")]
		public string Remark
		{
			get { return _Remark; }
			set { if (value != _Remark) { _Remark = value; OnPropertyChanged("Remark"); } }
		}
		#endregion
	}
}
