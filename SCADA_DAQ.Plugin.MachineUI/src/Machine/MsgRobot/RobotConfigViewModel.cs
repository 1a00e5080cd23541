/*
 * Holds a message robot's settings in a form that can be edited and that reports changes, and
 * converts them to and from the RobotConfig model. Create builds a view model through Restore,
 * which copies every field and then clears the new, deleted and modified flags. The explicit cast
 * converts the other way. The mentioned-mobile list is kept here as JSON text: Restore serializes
 * it and the cast parses it. ToString and UpdatePropertyByStr share a comma-joined "name,type,url"
 * text form.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SCADA_DAQ.Plugin.Machine.MsgRobot
{
    public class RobotConfigViewModel : ObservableObject
    {
        /// <summary>
        /// A fresh GUID is made for each instance. Restore replaces it with the stored config's ID,
        /// so only items built without Restore keep the generated one.
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();

        bool _IsEnable = true;

        [AutoViewProperty("启用")]
        public bool IsEnable
        {
            get { return _IsEnable; }
            set
            {
                if (value != _IsEnable)
                {
                    _IsEnable = value;
                    OnPropertyChanged(nameof(IsEnable));
                }
            }
        }

        string _RobotName;
        [AutoViewProperty("机器人名称")]
        public string RobotName
        {
            get { return _RobotName; }
            set
            {
                if (value != _RobotName)
                {
                    _RobotName = value;
                    OnPropertyChanged("RobotName");
                }
            }
        }
        RobotType _RobotType;
        [AutoViewProperty("机器人类型")]
        public RobotType RobotType
        {
            get { return _RobotType; }
            set
            {
                if (value != _RobotType)
                {
                    _RobotType = value;
                    OnPropertyChanged(nameof(RobotType));
                }
            }
        }
        string _WebHookUrl;
        [AutoViewProperty("WebHook地址")]
        public string WebHookUrl
        {
            get { return _WebHookUrl; }
            set
            {
                if (value != _WebHookUrl)
                {
                    _WebHookUrl = value;
                    OnPropertyChanged("WebHookUrl");
                }
            }
        }

        string _MentionedMobileList = "[\"@all\"]";

        public string MentionedMobileList
        {
            get { return _MentionedMobileList; }
            set
            {
                if (value != _MentionedMobileList)
                {
                    _MentionedMobileList = value;
                    OnPropertyChanged(nameof(MentionedMobileList));
                }
            }
        }

        string _Remark;
        [AutoViewProperty("备注")]
        public string Remark
        {
            get { return _Remark; }
            set
            {
                if (value != _Remark)
                {
                    _Remark = value;
                    OnPropertyChanged(nameof(Remark));
                }
            }
        }
        /// <summary>
        /// Produces the comma-joined "name,type,url" text that UpdatePropertyByStr reads back, with
        /// the enum written as its name.
        /// </summary>
        public override string ToString()
        {
            return $"{RobotName},{RobotType},{WebHookUrl}";
        }
        public void UpdatePropertyByStr(string str)  
        {
            try 
            {
                // Fields are assigned in order and any error is swallowed, so bad input leaves
                // partial results. With "A,B" where B is not a RobotType name, RobotName becomes A
                // while RobotType and WebHookUrl keep their old values. With only two valid
                // fields, result[2] throws after the first two are set.
                string[] result = str.Split(',');
                RobotName = result[0];
                RobotType = (RobotType)System.Enum.Parse(typeof(RobotType), result[1]);
                WebHookUrl = result[2];
            }
            catch (Exception)
            {
            }
        }

        public static RobotConfigViewModel Create(RobotConfig robot) 
        {
            RobotConfigViewModel robotConfigView = new RobotConfigViewModel();
            robotConfigView.Restore(robot);
            return robotConfigView;
        }
        internal void Restore(RobotConfig robotConfig)  
        {
            // A null config leaves every property untouched, including the flags below.
            if (robotConfig == null) return;
            this.ID = robotConfig.ID;
            this.WebHookUrl = robotConfig.WebHookUrl;
            this.IsEnable = robotConfig.IsEnable;
            this.RobotName = robotConfig.RobotName;
            this.RobotType = robotConfig.RobotType;
            this.Remark = robotConfig.Remark;
            // Falls back to empty JSON array text when serialization yields null.
            this.MentionedMobileList = JsonHelper.JsonSerialize(robotConfig.MentionedMobileList)??"[]";
            // These flags are cleared only after all the assignments above, so a restored item
            // ends up marked as neither new, deleted nor modified.
            IsDeleted = false;
            IsNewItem = false;
            IsModified = false;
        }
        public static explicit operator RobotConfig(RobotConfigViewModel viewModel) 
        {
            // Text that deserializes to null becomes an empty list, so this cast does not hand the
            // model a null MentionedMobileList.
            var MentionedMobileList = JsonHelper.JsonDeserialize<List<string>>(viewModel.MentionedMobileList);
            if (MentionedMobileList == null) MentionedMobileList = new List<string>();
            return new RobotConfig()
            {
                ID = viewModel.ID,
                IsEnable = viewModel.IsEnable,
                RobotName = viewModel.RobotName,
                RobotType = viewModel.RobotType,
                WebHookUrl = viewModel.WebHookUrl,
                MentionedMobileList = MentionedMobileList,
                Remark = viewModel.Remark
            };
        }
    }
}
