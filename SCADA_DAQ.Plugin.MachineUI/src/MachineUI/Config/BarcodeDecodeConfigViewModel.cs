/*
 * Edits a barcode decode setting made of a start flag, an end flag and a regex filter, and moves
 * these values to and from a wrapped domain config. Load copies the config into this view model
 * and Save copies this view model back, both through ExpCopyTo. Equality and hashing rely on the
 * ToString text, and UpdatePropertyByStr parses that same text back into the three properties.
 */
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA_DAQ.Plugin.Machine.BarcodeConfig;
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    using DI = SCADA_DAQ.Plugin.Machine.BarcodeConfig;
    using DM = SCADA_DAQ.Plugin.Machine;
    [XmlRoot("BarcodeReaderConfig")]
    public class BarcodeDecodeConfigViewModel : ObservableObject
    {
        /// <summary>
        /// Set only by the constructor that takes a config; Load and Save read and write it.
        /// </summary>
        DI.BarcodeDecodeConfig _config;

        StartFlag _StartChar;
        [AutoViewProperty(DisplayName = "起始符", Icon = "Material.PageFirst")]
        [XmlAttribute]
        public StartFlag StartChar
        {
            get { return this._StartChar; }
            set
            {
                if (value != this._StartChar)
                {
                    this._StartChar = value;
                    this.OnPropertyChanged("StartChar");
                }
            }
        }

        /// <summary>
        /// The end flag defaults to CR; the start flag keeps the enum's default value.
        /// </summary>
        EndFlag _EndChar = EndFlag.CR;
        [AutoViewProperty(DisplayName = "结束符", Icon = "Material.PageLast")]
        [XmlAttribute]
        public EndFlag EndChar
        {
            get { return this._EndChar; }
            set
            {
                if (value != this._EndChar)
                {
                    this._EndChar = value;
                    this.OnPropertyChanged("EndChar");
                }
            }
        }

        string _Filter;
        [AutoViewProperty(DisplayName = "条码过滤", Icon = "Material.FilterOutline", WaterMark = "通过正则表达式过滤", ToolTip = "请使用正则表达式过滤")]
        [XmlAttribute]
        public string Filter
        {
            get { return this._Filter; }
            set
            {
                if (value != this._Filter)
                {
                    this._Filter = value;
                    this.OnPropertyChanged("Filter");
                }
            }
        }

        public BarcodeDecodeConfigViewModel()
        {

        }

        public BarcodeDecodeConfigViewModel(DI.BarcodeDecodeConfig decodeConfig)
        {
            _config = decodeConfig;
        }

        public bool Load()
        {
            _config.ExpCopyTo(this, true, null);
            return true;
        }
        public bool Save()
        {
            this.ExpCopyTo(_config, true, null);
            return true;
        }

        public override int GetHashCode()
        {
            // The hash comes from the ToString text, so two instances with the same three values
            // hash alike.
            return this.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public static bool operator ==(BarcodeDecodeConfigViewModel a, BarcodeDecodeConfigViewModel b)
        {
            // Compares the ToString texts; the null-conditional operator makes two nulls equal and
            // makes a null unequal to any instance.
            return a?.ToString() == b?.ToString();
        }
        public static bool operator !=(BarcodeDecodeConfigViewModel a, BarcodeDecodeConfigViewModel b)
        {
            return a?.ToString() != b?.ToString();
        }

        public override string ToString()
        {
            // This labelled format is the one UpdatePropertyByStr expects; for example, an end
            // flag of CR appears as "结束符:CR" between the other two fields.
            return string.Format("起始符:{0} 结束符:{1} 过滤:{2}", this.StartChar, this.EndChar, this.Filter);
        }
        public void UpdatePropertyByStr(string value)
        {
           // Each regex takes the non-space token after its label; if a label is missing the match
           // is empty, and Enum.Parse throws on it, with no catch here.
           this.StartChar=(StartFlag)Enum.Parse(typeof(StartFlag), Regex.Match(value, @"(?<=起始符:)\S+(?=\s)").Value);
            this.EndChar = (EndFlag)Enum.Parse(typeof(EndFlag), Regex.Match(value, @"(?<=\s结束符:)\S+(?:\s|$)").Value);
            this.Filter = Regex.Match(value, @"(?<=\s过滤:)\S+(?:\s|$)").Value;
        }
    }
}
