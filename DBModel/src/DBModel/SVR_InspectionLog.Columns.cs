/*
 * Holds one inspection log record as a bindable object. Fourteen private fields each sit behind a
 * public property, and every setter stores the new value and calls the inherited OnPropertyChanged
 * with the property's name only when the value differs from the stored one. Assigning a value that
 * compares equal leaves both the field and the notification untouched, so repeated writes of the
 * same value are silent. Nothing in the class checks ranges or nulls, or ties fields to one
 * another; timestamps, user fields and counts keep whatever callers assign.
 */
using SCADA.CommonLib;
using System;

namespace DBModel
{
	/// <summary>
	/// 巡检记录表
	/// </summary>
	public partial class SVR_InspectionLog:ObservableObject
	{
		/// <summary>
		/// Every field starts at its type's default: 0 for the numbers, null for the strings and
		/// DateTime.MinValue for the dates. On a fresh instance, assigning ID = 0 or TaskName_Str =
		/// null therefore raises no notification, because the stored value already matches.
		/// </summary>
		private long _ID;
		private string _TaskName_Str;
		private string _ServerName_Str;
		private string _ServerUrl_Str;
		private string _InspectionContent_Str;
		private int _InspectionResult_Int;
		private string _InspectionReport_Str;
		private DateTime _InspectionTime_Dt;
		private int _ElapsedMilliseconds_Int;
		private string _CreateUser_Str;
		private DateTime _CreateTime_Dt;
		private DateTime _ModifyTime_Dt;
		private string _ModifyUser_Str;
		private string _Remark_Str;

		/// <summary>
		/// 编号 主键[^IGNORE_EXPORT]
		/// </summary>
		 public long ID
		{
			get { return _ID; }
			set
			{
				// The numeric comparison makes the setter idempotent: changing ID from 0 to 7
				// notifies once, and setting 7 again does nothing.
				if (value!=_ID)
				{
					_ID = value;
					// The property name is passed as a literal string, so renaming the property
					// means editing this text to match it.
					OnPropertyChanged("ID");
				}
			}
		}

		/// <summary>
		/// 任务名称
		/// </summary>
		 public string TaskName_Str
		{
			get { return _TaskName_Str; }
			set
			{
				// String inequality compares contents ordinally and case-sensitively. A different
				// instance holding the same text does not notify, "abc" to "ABC" does notify, and
				// null over null counts as equal.
				if (value != _TaskName_Str)
				{
					_TaskName_Str = value;
					OnPropertyChanged("TaskName_Str");
				}
			}
		}

		/// <summary>
		/// 服务器名称
		/// </summary>
		 public string ServerName_Str
		{
			get { return _ServerName_Str; }
			set
			{
				if (value != _ServerName_Str)
				{
					_ServerName_Str = value;
					OnPropertyChanged("ServerName_Str");
				}
			}
		}

		/// <summary>
		/// 服务器地址
		/// </summary>
		 public string ServerUrl_Str
		{
			get { return _ServerUrl_Str; }
			set
			{
				if (value != _ServerUrl_Str)
				{
					_ServerUrl_Str = value;
					OnPropertyChanged("ServerUrl_Str");
				}
			}
		}

		/// <summary>
		/// 巡检内容
		/// </summary>
		 public string InspectionContent_Str
		{
			get { return _InspectionContent_Str; }
			set
			{
				if (value != _InspectionContent_Str)
				{
					_InspectionContent_Str = value;
					OnPropertyChanged("InspectionContent_Str");
				}
			}
		}

		/// <summary>
		/// 巡检结果
		/// </summary>
		 public int InspectionResult_Int
		{
			get { return _InspectionResult_Int; }
			set
			{
				// Any integer is accepted here; the class defines no set of allowed result codes.
				if (value!=_InspectionResult_Int)
				{
					_InspectionResult_Int = value;
					OnPropertyChanged("InspectionResult_Int");
				}
			}
		}

		/// <summary>
		/// 巡检报告
		/// </summary>
		 public string InspectionReport_Str
		{
			get { return _InspectionReport_Str; }
			set
			{
				if (value != _InspectionReport_Str)
				{
					_InspectionReport_Str = value;
					OnPropertyChanged("InspectionReport_Str");
				}
			}
		}

		/// <summary>
		/// 巡检时间
		/// </summary>
		 public DateTime InspectionTime_Dt
		{
			get { return _InspectionTime_Dt; }
			set
			{
				// DateTime equality compares ticks only. A value that differs solely in Kind, for
				// example the same instant tagged Utc instead of Local, counts as unchanged, and
				// the field keeps its old Kind.
				if (value != _InspectionTime_Dt)
				{
					_InspectionTime_Dt = value;
					OnPropertyChanged("InspectionTime_Dt");
				}
			}
		}

		/// <summary>
		/// 运行毫秒数
		/// </summary>
		 public int ElapsedMilliseconds_Int
		{
			// An int holds at most 2,147,483,647 milliseconds, about 24.8 days, so a longer
			// duration cannot be stored in this property.
			get { return _ElapsedMilliseconds_Int; }
			set
			{
				if (value!=_ElapsedMilliseconds_Int)
				{
					_ElapsedMilliseconds_Int = value;
					OnPropertyChanged("ElapsedMilliseconds_Int");
				}
			}
		}

		/// <summary>
		/// 创建用户标识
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
		/// 创建时间
		/// </summary>
		 public DateTime CreateTime_Dt
		{
			get { return _CreateTime_Dt; }
			set
			{
				if (value != _CreateTime_Dt)
				{
					_CreateTime_Dt = value;
					OnPropertyChanged("CreateTime_Dt");
				}
			}
		}

		/// <summary>
		/// 最后修改时间
		/// </summary>
		 public DateTime ModifyTime_Dt
		{
			get { return _ModifyTime_Dt; }
			set
			{
				// Same tick-only comparison as the other DateTime setters; the class never updates
				// this value by itself when other properties change.
				if (value != _ModifyTime_Dt)
				{
					_ModifyTime_Dt = value;
					OnPropertyChanged("ModifyTime_Dt");
				}
			}
		}

		/// <summary>
		/// 修改用户标识[^ALLOW_NULL]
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
		/// 备注[^ALLOW_NULL]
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

	}
}
