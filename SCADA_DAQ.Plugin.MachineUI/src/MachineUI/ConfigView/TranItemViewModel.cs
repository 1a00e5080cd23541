/*
 * Provides an observable view model for one transfer item, holding its machine id, parent machine
 * id, a constant value and a linked register. Each setter raises a change notification only when
 * the value really changes. Setting MachineId also copies it into LinkReg and refreshes
 * LinkRegStr.
 */
namespace SCADA_DAQ.Plugin.MachineUI.ConfigView
{
    using SCADA.CommonLib;
    using SCADA_DAQ.Plugin.MachineUI.Config;

    public class TranItemViewModel:ObservableObject
    {
        private string _MachineId;
        /// <summary>
        /// 机器id,如果为this,表示本机
        /// </summary>
        public string MachineId
        {
            get { return _MachineId; }
            set
            {
                if (value != _MachineId)
                {
                    _MachineId = value;
                    // LinkReg receives the raw value, so "this" is stored as is rather than
                    // resolved to the parent id.
                    LinkReg.MachineId = MachineId;
                    OnPropertyChanged(nameof(MachineId));
                    OnPropertyChanged(nameof(LinkRegStr));
                }
            }
        }

        private string _ParentMachineId;
        /// <summary>
        /// 父机器id
        /// </summary>
        public string ParentMachineId
        {
            get { return _ParentMachineId; }
            set
            {
                if (value != _ParentMachineId)
                {
                    _ParentMachineId = value;
                    OnPropertyChanged(nameof(ParentMachineId));
                }
            }
        }

        private string _ConstValue;

        public string ConstValue
        {
            get { return _ConstValue; }
            set
            {
                if (value != _ConstValue)
                {
                    _ConstValue = value;
                    OnPropertyChanged(nameof(ConstValue));
                }
            }
        }

        /// <summary>
        /// 获取真实机器id,this取父机器ID
        /// </summary>
        /// <returns></returns>
        public string GetRealMachineId()
        {
            // An empty or "this" id resolves to ParentMachineId, while "M1" is returned unchanged.
            if (!string.IsNullOrEmpty(MachineId) && MachineId != "this")
            {
                return MachineId;
            }
            else
            {
                return ParentMachineId;
            }
        }

        public LinkRegViewModel LinkReg { get; set; } = new LinkRegViewModel();

        public void OnLinkRegChanged()
        {
            // Callers that edit LinkReg directly call this, because changes inside LinkReg are not
            // observed here.
            OnPropertyChanged(nameof(LinkRegStr));
        }

        public string LinkRegStr
        {
            // Yields null until LinkReg has both a machine id and a variable; otherwise it is
            // LinkReg's ToString text.
            get { return (string.IsNullOrEmpty(LinkReg?.MachineId) || string.IsNullOrEmpty(LinkReg?.Variable)) ? null : $"{LinkReg}" ; }
            set
            {
                // The setter parses the text into LinkReg and raises no notification for
                // LinkRegStr itself.
                LinkReg?.UpdatePropertyByStr(value);
            }
        }
    }
}
