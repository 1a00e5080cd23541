/*
 * Holds one access-type row as four change-notifying properties: ID and AccessType as long values,
 * plus two strings. Each setter stores the value and passes its own property name to
 * OnPropertyChanged only when the value differs, so assigning an equal value again raises nothing.
 */
namespace SCADA_DAQ.Plugin.CoreUI.Model
{
	public class Sys_Enum_AccessType:SCADA.CommonLib.ObservableObject
	{
		
		#region  表字段
		
		private long _ID;
		
		private long _AccessType;
		
		private string _AccessTypeName_Str;
		
		private string _AccessRemark_Str;
		
		
		public long ID
		{
			get{return _ID;}
			set {
                if (value != _ID)
                {
					_ID = value;
					OnPropertyChanged("ID");
					
				}
			}
		}
		
		
		public long AccessType
		{
			get{return _AccessType;}
			set {
                // Any long is accepted; nothing here restricts AccessType to a set of known codes.
                if (value != _AccessType)
                {
					_AccessType = value;
					OnPropertyChanged("AccessType");
					
				}
			}
		}
		
		
		public string AccessTypeName_Str
		{
			get{return _AccessTypeName_Str;}
			set {
                if (value != _AccessTypeName_Str)
                {
					_AccessTypeName_Str = value;
					OnPropertyChanged("AccessTypeName_Str");
					
				}
			}
		}
		
		
		public string AccessRemark_Str
		{
			get{return _AccessRemark_Str;}
			set {
                if (value != _AccessRemark_Str)
                {
					_AccessRemark_Str = value;
					OnPropertyChanged("AccessRemark_Str");
					
				}
			}
		}
		

		#endregion
	}

}
