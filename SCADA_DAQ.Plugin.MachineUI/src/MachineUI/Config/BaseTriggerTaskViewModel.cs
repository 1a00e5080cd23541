/*
 * Holds the editable settings shared by trigger-driven tasks: name, enabled flag, trigger mode,
 * cycle period and the register that fires the trigger. TriggerParameter is a single text view
 * over those settings. Its getter composes text from HDATriggerModel, CycleTime or TriggerRegInfo,
 * and its setter parses such text back into CycleTime or hands it to TriggerRegInfo. Changes made
 * inside TriggerRegInfo are relayed as change notifications for the properties derived from it, so
 * bound views refresh without knowing about the nested object.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.Machine.AlarmConfig;
using SCADA_DAQ.Plugin.Machine.HDAConfig;
using SCADA_DAQ.Plugin.MachineUI.Alarm;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Windows;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    public abstract class BaseTriggerTaskViewModel : ObservableObject
    {
        /// <summary>
        /// Property initializers run before this body, so TriggerRegInfo already holds its new
        /// TriggerRegViewModel when the handler is attached.
        /// </summary>
        protected BaseTriggerTaskViewModel()
        {
            TriggerRegInfo.PropertyChanged += TriggerRegInfo_PropertyChanged;
        }
        public string LinkRegStr
        {
            // Yields "machineId,regName", for example "M1,Start". It returns null when either part
            // is empty, so an incomplete register shows as nothing rather than a stray comma.
            get
            {
                if (string.IsNullOrEmpty(TriggerRegInfo.MachineId) || string.IsNullOrEmpty(TriggerRegInfo.RegName))
                {
                    return null;
                }
                else
                {
                    return TriggerRegInfo.MachineId + "," + TriggerRegInfo.RegName ;
                }
            }
            set
            {
            }
        }
        public string TaskId
        {
            get { return _TaskId; }
            set {
                if (value != _TaskId)
                {
                    _TaskId = value;
                    OnPropertyChanged("TaskId");
                }
            }
        }
        private string _TaskId;

        /// <summary>
        /// Any change inside TriggerRegInfo may alter the three values derived from it, so all
        /// three are re-announced whichever property changed.
        /// </summary>
        private void TriggerRegInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("LinkRegStr");
            OnPropertyChanged("TriggerRegInfo");
            OnPropertyChanged("TriggerParameter");
        }

        [AutoViewProperty("任务名称", Icon = "CalendarCheck", DisplayIndex = 1)]
        public string TaskName
        {
            get { return _TaskName; }
            set
            {
                if (value != _TaskName)
                {
                    _TaskName = value;
                    OnPropertyChanged("TaskName");
                }
            }
        }
        private string _TaskName;

        [AutoViewProperty("是否启用", Icon = "Check", DisplayIndex = 2)]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }
        private bool _IsEnable = true;
        public TriggerRegViewModel TriggerRegInfo { get; set; } = new TriggerRegViewModel();

        [AutoViewProperty("触发模式", Icon = "FlashOutline", DisplayIndex = 9)]
        public HDATriggerModel HDATriggerModel
        {
            get { return _HDATriggerModel; }
            set
            {
                if (value != _HDATriggerModel)
                {
                    _HDATriggerModel = value;
                    OnPropertyChanged("HDATriggerModel");
                    OnPropertyChanged("TriggerParameter");

                    // Shows the cycle-time field, bound through VisibilityBinding on CycleTime,
                    // only while the mode is Cyclical.
                    CycTimeVisibility = value == HDATriggerModel.Cyclical ? Visibility.Visible : Visibility.Collapsed;
                    OnPropertyChanged("CycTimeVisibility");
                }
            }
        }
        private HDATriggerModel _HDATriggerModel;

        private Visibility _CycTimeVisibility = Visibility.Collapsed;
        public Visibility CycTimeVisibility
        {
            get { return _CycTimeVisibility; }
            set
            {
                if (value != _CycTimeVisibility)
                {
                    _CycTimeVisibility = value;
                    OnPropertyChanged("CycTimeVisibility");
                }
            }
        }
        [AutoViewProperty("触发周期(s)", Icon = "Timer10", VisibilityBinding = "CycTimeVisibility", DisplayIndex = 10)]
        [Range(0.1, 7200.0)]
        public double CycleTime
        {
            get { return _CycleTime; }
            set
            {
                if (value != _CycleTime)
                {
                    _CycleTime = value;
                    OnPropertyChanged("CycleTime");
                    OnPropertyChanged("TriggerParameter");
                }
            }
        }
        private double _CycleTime = 10;

        [AutoViewProperty("触发参数")]
        public string TriggerParameter
        {
            get
            {
                // The text depends on the mode. None gives "None", Cyclical with CycleTime 10
                // gives "触发周期:10s", and TriggerReg gives the register's own text; any other mode
                // also falls back to "None".
                if (HDATriggerModel == HDATriggerModel.None)
                {
                    return "None";
                }
                else if (HDATriggerModel == HDATriggerModel.Cyclical)
                {
                    return $"触发周期:{CycleTime}s";
                }
                else if (HDATriggerModel == HDATriggerModel.TriggerReg)
                {
                    return TriggerRegInfo?.ToString();
                }
                return "None";
            }
            set
            {
                // Parsing only fills CycleTime or TriggerRegInfo and never changes
                // HDATriggerModel, so "None" has nothing to update.
                if ((value == "None"))
                {
                    return;
                }

                // An exception from either parse branch is discarded, so text that cannot be
                // parsed leaves the previous values in place.
                try
                {
                    // Up to 7 whole digits with an optional fractional part are matched, so
                    // "触发周期:2.5s" sets CycleTime to 2.5.
                    if (Regex.IsMatch(value, @"(?<=触发周期:)\d{1,7}(?:\.\d+)?(?=s)"))
                    {
                        var cycleTime = Regex.Match(value, @"(?<=触发周期:)\d{1,7}(?:\.\d+)?(?=s)").Value;
                        if (!string.IsNullOrEmpty(cycleTime))
                        {
                            CycleTime = double.Parse(cycleTime);
                        }

                    }
                    else
                    {
                        // Text without the cycle pattern is treated as register text, and
                        // TriggerRegInfo parses it itself.
                        TriggerRegInfo.UpdatePropertyByStr(value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Meant as a handler for child objects. Any change except the IsModified and IsNewItem
        /// bookkeeping flags is re-announced as a change of "Mapping", so a derived class's mapping
        /// list counts as changed when one of its items is edited.
        /// </summary>
        protected void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IsModified) && e.PropertyName != nameof(IsNewItem))
            {
                OnPropertyChanged("Mapping");
            }
        }
    }
}
