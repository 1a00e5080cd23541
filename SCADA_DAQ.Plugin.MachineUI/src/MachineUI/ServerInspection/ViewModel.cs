/*
 * View models for the server-inspection screens. One wraps a message-robot configuration with
 * change-notifying enable and selection flags; the other describes a notification resource with a
 * change-notifying selection flag. Each flag raises a property change only when the new value
 * differs from the stored one, so repeated assignments do not refresh bindings.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.AccountManagement;
using SCADA_DAQ.Plugin.Machine.MsgRobot;
using SCADA_DAQ.Plugin.Machine.ServerInspection;

namespace SCADA_DAQ.Plugin.MachineUI.ServerInspection
{
    public class InspectionRobotViewModel : ObservableObject
    {

        public string ID { get; set; }
        public string RobotID { get; set; }
        private bool _IsEnable;

        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (_IsEnable != value)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }
        /// <summary>
        /// Derived from the backing field: "是" when enabled, "否" otherwise. Setting IsEnable
        /// notifies only "IsEnable", not this name.
        /// </summary>
        public string IsEnable_Str => (!_IsEnable) ? "否" : "是";
        private bool _IsChecked;

        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked != value)
                {
                    _IsChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }
        public string RobotName { get; set; }
        public RobotType RobotType { get; set; }
        public string WebHookUrl { get; set; }

        public string Remark { get; set; }
        public string Status { get; set; }


        public SVRInspectionTask InspectionTask { get; set; }


        /// <summary>
        /// Returns null for a null config. Otherwise it copies the config's fields and sets
        /// IsModified and IsNewItem to false, so the object starts as an unchanged existing item.
        /// ID, Status and InspectionTask are left unset.
        /// </summary>
        public static InspectionRobotViewModel Create(RobotConfig robotConfig)
        {
            if (robotConfig == null) return null;

            return new InspectionRobotViewModel()
            {
                RobotID = robotConfig.ID,
                IsEnable = robotConfig.IsEnable,
                RobotName = robotConfig.RobotName,
                RobotType = robotConfig.RobotType,
                WebHookUrl = robotConfig.WebHookUrl,
                Remark = robotConfig.Remark,
                IsModified = false,
                IsNewItem = false,
            };
        }

    }

    public class NotificationViewModel : ObservableObject
    {

        public string ID { get; set; }
        public SVRInspectionTask InspectionTask { get; set; }
        public string ResName { get; set; }
        public string Detail { get; set; }
        public string Status { get; set; }
        public AccountType ResType { get; set; }
        private bool _IsChecked;

        public bool IsChecked
        {
            get { return _IsChecked; }

            set
            {
                if (value != _IsChecked)
                {
                    _IsChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }
    }
}
