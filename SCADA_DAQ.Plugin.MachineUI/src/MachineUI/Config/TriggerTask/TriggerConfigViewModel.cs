/*
 * Edits how a task is triggered: by a fixed cycle, by a Cron schedule or by a register, with None
 * as a further mode. The TriggerModel setter toggles the visibilities that the generated editor
 * uses to show either the cycle time or the Cron field. TriggerParameter folds the active mode's
 * setting into one display string, and its setter parses such a string back into CycleTime,
 * CronExpression or TriggerRegInfo. The constructor builds a command that opens a Cron editor
 * dialog and writes the result into CronExpression.
 */
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using SCADA.CommonLib;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using SCADA.CommonCtrl.Wpf;
using System.Windows;
using SCADA.CommonCtrl.WpfControl;
using SCADA.CommonCtrl.WpfWindow;
using SCADA.CommonCtrl;
using System.Text.RegularExpressions;
using System;
using SCADA_DAQ.Plugin.MachineUI.Alarm;

namespace SCADA_DAQ.Plugin.MachineUI.Config.TriggerTask
{
    public class TriggerConfigViewModel : ObservableObject
    {
        private TriggerModel _TriggerModel;
        private string? _MachineId;
        private Visibility _CycTimeVisibility = Visibility.Collapsed;
        private Visibility _CronVisibility;
        private double _CycleTime = 10.0;
        private DelegateCommand? _PolicyEidtCmd;
        /// <summary>
        /// The default runs once a minute at second 0 and is also a key of CronSource, so the
        /// option list starts on a listed entry.
        /// </summary>
        private string? _CronExpression = "0 * * * * ?";
        /// <summary>
        /// Register trigger settings; the MachineId setter keeps their MachineId equal to this
        /// object's MachineId.
        /// </summary>
        public TriggerRegViewModel TriggerRegInfo { get; set; } = new TriggerRegViewModel();
        /// <summary>
        /// Preset schedules for the Cron field: keys are the stored expressions and values are the
        /// labels shown, as selected by SelectedValuePath and DisplayMemberPath on CronExpression.
        /// </summary>
        public Dictionary<string, string> CronSource { get; set; } = new()
        {
             {"0/1 * * * * ?","每 1 秒执行一次"},
             {"0/10 * * * * ?","每 10 秒执行一次"},
             {"0 * * * * ?","每分钟执行一次(0 秒时)"},
             {"0 0/10 * * * ?","每 10 分钟执行一次"},
             {"0 0 * * * ?","每小时执行一次(整点)"},
              {"0 0 0/2 * * ?","每2小时执行一次"},
             {"0 0 0 * * ?","每天0点(午夜)执行一次"},
        };

        public TriggerConfigViewModel()
        {
            // CanExecuteFunc returns true in every case, so the edit button is never disabled.
            PolicyEidtCmd = new DelegateCommand()
            {
                ButtonKind = ButtonKind.NormalPhoto,
                ButtonStyle = ControlStyle.Primary,
                DisplayModel = DisplayModel.All,
                Title = "修改执行计划",
                CanExecuteFunc = (o) => true,
                ExecuteAction = (o) =>
                {
                    var cronEdit = new CronConfigView
                    {
                        Height = 618,
                        Width = 1000
                    };
                    // The editor is seeded with the current expression before the dialog opens.
                    cronEdit.SetCronStr(CronExpression);
                    var wind = new FrmInputForm
                    {
                        Content = cronEdit,
                        Title = "编辑执行策略"
                    };
                    // The result is written back only when the dialog returns true; cancelling or
                    // closing leaves CronExpression as it was.
                    if (wind.ShowDialog() == true)
                    {
                        CronExpression = cronEdit.CronStr;
                    }
                }
            };
        }

        [AutoViewProperty("触发模式", Icon = "FlashOutline", DisplayIndex = 9)]
        public TriggerModel TriggerModel
        {
            get => _TriggerModel; set
            {
                if (value != _TriggerModel)
                {
                    _TriggerModel = value;
                    OnPropertyChanged("TriggerModel");
                    // TriggerParameter is built from the mode, so it is announced together with
                    // TriggerModel.
                    OnPropertyChanged("TriggerParameter");
                    // Cyc shows only the cycle time and Cron shows only the expression; None and
                    // Reg hide both.
                    CycTimeVisibility = value == TriggerModel.Cyc ? Visibility.Visible : Visibility.Collapsed;
                    CronVisibility = value == TriggerModel.Cron ? Visibility.Visible : Visibility.Collapsed;
                    OnPropertyChanged("CycTimeVisibility");
                    OnPropertyChanged("CronVisibility");
                }
            }
        }

        public string? MachineId
        {
            get => _MachineId; set
            {
                if (value != _MachineId)
                {
                    _MachineId = value;
                    // The register info receives the same id, and LinkRegStr is notified because
                    // it is built from that id.
                    TriggerRegInfo.MachineId = value;
                    OnPropertyChanged("MachineId");
                    OnPropertyChanged("LinkRegStr");
                }
            }
        }

        public Visibility CycTimeVisibility
        {
            get => _CycTimeVisibility; set
            {
                if (value != _CycTimeVisibility)
                {
                    _CycTimeVisibility = value;
                    OnPropertyChanged("CycTimeVisibility");
                }
            }
        }

        public Visibility CronVisibility
        {
            get => _CronVisibility; set
            {
                if (value != _CronVisibility)
                {
                    _CronVisibility = value;
                    OnPropertyChanged("CronVisibility");
                }
            }
        }

        [Range(0.1, 7200)]
        [AutoViewProperty("触发周期(s)", VisibilityBinding = "CycTimeVisibility",DisplayIndex = 10, Icon = "Timer10")]
        public double CycleTime
        {
            get => _CycleTime;
            set
            {
                if (value != _CycleTime)
                {
                    _CycleTime = value;
                    OnPropertyChanged("CycleTime");
                    // The summary string embeds the cycle time, so a value of 10.0 makes
                    // TriggerParameter read "周期:10s".
                    OnPropertyChanged("TriggerParameter");
                }
            }
        }

        public DelegateCommand? PolicyEidtCmd
        {
            get => _PolicyEidtCmd;
            set
            {
                if (value != _PolicyEidtCmd)
                {
                    _PolicyEidtCmd = value;
                    OnPropertyChanged("PolicyEidtCmd");
                }
            }
        }

        [AutoViewProperty("Cron表达式", VisibilityBinding = "CronVisibility", OptionItemsSource = "CronSource", SelectedValuePath = "Key",DisplayMemberPath="Value",CommandBindingPath = "PolicyEidtCmd",DisplayIndex = 10, Icon = "Timer10")]
        public string? CronExpression
        {
            get => _CronExpression;
            set
            {
                if (value != _CronExpression)
                {
                    _CronExpression = value;
                    OnPropertyChanged("CronExpression");
                }
            }
        }

        [AutoViewProperty("触发参数")]
        public string? TriggerParameter
        {
            get
            {
                // Builds the summary shown in the editor from the active mode: Cyc with 2.5 gives
                // "周期:2.5s", Cron gives "Cron:" followed by the expression, Reg uses
                // TriggerRegInfo's ToString, and None or any other value gives "None".
                return TriggerModel switch
                {
                    SCADA_DAQ.Plugin.Machine.TriggerTask.TriggerModel.None => "None",
                    SCADA_DAQ.Plugin.Machine.TriggerTask.TriggerModel.Cyc => $"周期:{CycleTime}s",
                    SCADA_DAQ.Plugin.Machine.TriggerTask.TriggerModel.Cron => $"Cron:{CronExpression}",
                    SCADA_DAQ.Plugin.Machine.TriggerTask.TriggerModel.Reg => TriggerRegInfo?.ToString(),
                    _ => "None",
                };
            }
            set
            {
                // The string "None" is ignored; any other string is tried as a cycle, then as a
                // Cron expression, then as register text, in that order.
                if (value != "None")
                {
                    try
                    {
                        // Seconds of up to 7 whole digits, with an optional fractional part, are
                        // read back: "周期:10s" sets CycleTime to 10 and "周期:0.5s" sets it to 0.5.
                        if (Regex.IsMatch(value, @"(?<=周期:)\d{1,7}(?:\.\d+)?(?=s)"))
                        {
                            var str = Regex.Match(value, @"(?<=周期:)\d{1,7}(?:\.\d+)?(?=s)").Value;
                            if (!string.IsNullOrEmpty(str))
                            {
                                CycleTime = double.Parse(str);
                            }
                        }
                        else if (Regex.IsMatch(value, @"(?<=Cron:)\S+"))
                        {
                            // The check requires a non-blank character right after "Cron:", but
                            // the capture takes the rest of the text and trims it because Cron
                            // expressions contain spaces, so "Cron:0 0 * * * ? " becomes "0 0 * *
                            // * ?".
                            var str = Regex.Match(value, @"(?<=Cron:).+").Value.Trim();
                            if (!string.IsNullOrEmpty(str))
                            {
                                CronExpression = str;
                            }
                        }
                        else
                        {
                            // Text that matches neither pattern is handed to the register info to
                            // parse.
                            TriggerRegInfo.UpdatePropertyByStr(value);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        public string? LinkRegStr
        {
            get
            {
                // Both the machine id and the register name are required; "M1" and "Temp" give
                // "M1,Temp", while a missing name gives null.
                if (string.IsNullOrEmpty(TriggerRegInfo.MachineId) || string.IsNullOrEmpty(TriggerRegInfo.RegName))
                {
                    return null;
                }
                return TriggerRegInfo.MachineId + "," + TriggerRegInfo.RegName;
            }
            set
            {

            }
        }
    }
}
