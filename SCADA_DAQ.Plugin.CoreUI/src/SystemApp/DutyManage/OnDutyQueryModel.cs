/*
 * Holds the duty roster's filter fields for the App_Onduty table. Each Query attribute ties a
 * property to a column and an operator, with person and contact matched by Like and post by Equal.
 * Setters raise change notification only when the value differs, so setting the same value again
 * triggers no refresh.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;

namespace SCADA_DAQ.Plugin.CoreUI.SystemApp.DutyManage
{
	public class OnDutyQueryModel : CommonQuery
	{
		#region Properties
		private string _DutyPerson;
		private string _Post;
		private string _Contact;
	
		/// <summary>
		/// 值班人
		/// </summary>
		[AutoViewProperty("值班人", Icon = "Material.AccountCircleOutline")]
		[Query("DutyPerson_Str", QueryOperator.Like)]
		public string DutyPerson
		{
			get { return _DutyPerson; }
			set
			{
				if (value != _DutyPerson)
				{
					_DutyPerson = value;
					OnPropertyChanged("DutyPerson");
				}
			}
		}
		/// <summary>
		/// 职务
		/// </summary>
		[AutoViewProperty("职务", Icon = "Material.AccountDetailsOutline")]
		[Query("Post_Str", QueryOperator.Equal)]
		public string Post
		{
			get { return _Post; }
			set
			{
				if (value != _Post)
				{
					_Post = value;
					OnPropertyChanged("Post");
				}
			}
		}
		/// <summary>
		/// 联系方式
		/// </summary>
		[AutoViewProperty("联系方式", Icon = "Material.CellphoneBasic")]
		[Query("Contact_Str", QueryOperator.Like)]
		public string Contact
		{
			get { return _Contact; }
			set
			{
				if (value != _Contact)
				{
					_Contact = value;
					OnPropertyChanged("Contact");
				}
			}
		}
	
		#endregion
		public OnDutyQueryModel():base(Env.DAL.CreateTable("App_Onduty"))
		{
		}
	}
}
