/*
 * Event data carrying a list of float test values, initially empty.
 */
using System.Collections.Generic;

namespace SCADA.Drive.Omron
{
    public class SmartCameraTestComplted : System.EventArgs
    {
        public List<float> TestItem { get; set; } = new List<float>();
    }
}
