/*
 * Holds one inspection-target relation row as a bindable object with four properties, each
 * notifying through OnPropertyChanged only when an assigned value differs from the stored one. Its
 * own ID is a string, while InspectionID is a long, the same type as SVR_InspectionLog.ID.
 */
using SCADA.CommonLib;

namespace DBModel
{
	/// <summary>
	/// 巡检目标关系表
	/// </summary>
	public partial class SVR_Inspection_Relation:ObservableObject
	{
		private string _ID;
		private long _InspectionID;
		private string _ResType_Str;
		private string _ResName_Str;

		/// <summary>
		/// 编号 主键[^IGNORE_EXPORT]
		/// </summary>
		 public string ID
		{
			get { return _ID; }
			set
			{
				// Strings compare by content, so assigning null over null or the same text again
				// is silent.
				if (value != _ID)
				{
					_ID = value;
					OnPropertyChanged("ID");
				}
			}
		}

		/// <summary>
		/// 巡检编号
		/// </summary>
		 public long InspectionID
		{
			get { return _InspectionID; }
			set
			{
				// A plain numeric comparison; nothing here checks that the number refers to an
				// existing log row.
				if (value!=_InspectionID)
				{
					_InspectionID = value;
					OnPropertyChanged("InspectionID");
				}
			}
		}

		/// <summary>
		/// 资源类型
		/// </summary>
		 public string ResType_Str
		{
			get { return _ResType_Str; }
			set
			{
				if (value != _ResType_Str)
				{
					_ResType_Str = value;
					OnPropertyChanged("ResType_Str");
				}
			}
		}

		/// <summary>
		/// 资源名称
		/// </summary>
		 public string ResName_Str
		{
			get { return _ResName_Str; }
			set
			{
				if (value != _ResName_Str)
				{
					_ResName_Str = value;
					OnPropertyChanged("ResName_Str");
				}
			}
		}

	}
}
