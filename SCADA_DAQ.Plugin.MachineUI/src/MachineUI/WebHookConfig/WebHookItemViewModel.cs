/*
 * Edits one web-hook entry: a key, a description and the linked machine register it reports. Key
 * falls back to the register's variable name when none is entered, so register changes are relayed
 * as Key and LinkRegStr notifications. Create builds the editor from a stored WebHookItem, and the
 * explicit conversion turns it back into one.
 */
using SCADA_DAQ.Plugin.Machine;
using SCADA_DAQ.Plugin.MachineUI.Config;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.WebHookConfig;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.MachineUI.WebHookConfig
{
    public class WebHookItemViewModel : ObservableObject
    {
        public WebHookItemViewModel()
        {
            LinkReg.PropertyChanged += LinkReg_PropertyChanged;
        }

        private void LinkReg_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Key");
            OnPropertyChanged("LinkRegStr");
        }

        public string LinkRegStr
        {
            get
            {
                // Null unless both MachineId and Variable are set; otherwise LinkReg formats
                // itself.
                if (string.IsNullOrEmpty(LinkReg?.MachineId) || string.IsNullOrEmpty(LinkReg?.Variable))
                {
                    return null;
                }
                else
                {
                    return LinkReg.ToString();
                }
            }
            set
            {
                LinkReg?.UpdatePropertyByStr(value);
            }
        }

        [AutoViewProperty("Key")]
        [StringLength(128, MinimumLength = 1)]
        public string Key
        {
            get
            {
                // An empty stored key shows LinkReg.Variable instead. The conversion to
                // WebHookItem reads this getter, so the fallback value is what gets saved.
                if (!string.IsNullOrEmpty(_Key))
                    return _Key;
                else
                    return LinkReg.Variable;
            }
            set {
                if (value != _Key)
                {
                    _Key = value;
                    OnPropertyChanged("Key");
                }
            }
        }
        private string _Key;

        [AutoViewProperty("描述")]
        public string Desc
        {
            get { return _Desc; }
            set {
                if (value != _Desc)
                {
                    _Desc = value;
                    OnPropertyChanged("Desc");
                }
            }
        }
        private string _Desc;

        public LinkRegViewModel LinkReg { get; set; } = new LinkRegViewModel();

        public static explicit operator WebHookItem(WebHookItemViewModel model)
        {
            return new WebHookItem()
            {
                Key = model.Key,
                Desc = model.Desc,
                LinkReg = new LinkReg()
                {
                    MachineId = model.LinkReg?.MachineId,
                    Variable = model.LinkReg?.Variable,
                    LinkProperty = model.LinkReg.LinkProperty
                }
            };
        }

        public static WebHookItemViewModel Create(WebHookItem mappingItem)
        {
            return new WebHookItemViewModel()
            {
                Key = mappingItem.Key,
                Desc = mappingItem.Desc,
                LinkReg = {
                    Length = mappingItem.LinkReg.Length,
                    MachineId = mappingItem.LinkReg.MachineId,
                    Variable = mappingItem.LinkReg.Variable,
                    LinkProperty = mappingItem.LinkReg.LinkProperty,
                },
                IsNewItem = false,
                IsModified = false,
            };
        }
    }
}
