/*
 * Converts instrument settings between the editable view model and the
 * Machine.Config.InstrumentConfig record. Both directions first copy the same shared fields. Then
 * they pick TCP or serial handling for ComInfo by looking up CommWay in DeviceHelper's CommWays
 * and passing the result to CommWayIsTcp. Because of that lookup, CommWay has to be copied before
 * ComInfo is converted.
 */
using Newtonsoft.Json;
using SCADA_DAQ.Plugin.Machine;
using System.Xml.Serialization;

namespace SCADA_DAQ.Plugin.MachineUI.Config
{
    [XmlRoot("Instrument")]
    public class InstrumentConfigViewModel : BaseDeviceConfigViewModel
    {
        public static explicit operator Machine.Config.InstrumentConfig(InstrumentConfigViewModel viewModel)
        {
            var instrumentConfig = new Machine.Config.InstrumentConfig()
            {
                PollRate = viewModel.PollRate,
                CommWay = viewModel.CommWay,
                Desc = viewModel.Desc,
                IsEnable = viewModel.IsEnable,
                DeviceID = viewModel.DeviceID,
                DeviceAddress = viewModel.DeviceAddress,
                DeviceType = viewModel.DeviceType,
                UID = viewModel.UID,
                Protocol = viewModel.Protocol,
            };
            // The lookup reads the CommWay already copied into instrumentConfig. The cast to the
            // TCP or serial view model throws InvalidCastException if ComInfo holds a different
            // view model type.
            if (DeviceHelper.CommWayIsTcp(DeviceHelper.GetInstance().CommWays[instrumentConfig.CommWay]))
            {
                instrumentConfig.ComInfo = (SCADA.CommConfig.TCPCommConfig)(CommConfig.TcpCommConfigViewModel)viewModel.ComInfo;
            }
            else
            {
                instrumentConfig.ComInfo = (SCADA.CommConfig.SerialCommConfig)(CommConfig.SerialCommConfigViewModel)viewModel.ComInfo;
            }
            return instrumentConfig;
        }
        public static InstrumentConfigViewModel Create(Machine.Config.InstrumentConfig config)
        {
            var viewmodel = new InstrumentConfigViewModel()
            {
                PollRate = config.PollRate,
                CommWay = config.CommWay,
                Desc = config.Desc,
                IsEnable = config.IsEnable,
                DeviceID = config.DeviceID,
                DeviceAddress = config.DeviceAddress,
                DeviceType = config.DeviceType,
                UID = config.UID,
                Protocol = config.Protocol,
            };
            // Same TCP-or-serial check as the conversion, using the CommWay just set on the view
            // model. The record's ComInfo is cast to the matching concrete config type before it
            // is wrapped.
            if (DeviceHelper.CommWayIsTcp(DeviceHelper.GetInstance().CommWays[viewmodel.CommWay]))
            {
                viewmodel.ComInfo = BaseCommViewModel.Create((SCADA.CommConfig.TCPCommConfig)config.ComInfo);
            }
            else
            {
                viewmodel.ComInfo = BaseCommViewModel.Create((SCADA.CommConfig.SerialCommConfig)config.ComInfo);
            }
            return viewmodel;
        }
    }
}
