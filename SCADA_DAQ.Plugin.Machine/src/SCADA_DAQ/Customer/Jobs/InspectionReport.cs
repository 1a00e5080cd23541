/*
 * Records one server inspection run: the task, its test result, what was inspected, the report
 * text, when it ran, and how many milliseconds it took.
 */
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Machine.ServerInspection;
using System;
using System.Threading.Tasks;

namespace SCADA_DAQ.Customer.Jobs
{
    public class InspectionReport
    {
        public SVRInspectionTask Task { get; set; }
        public TestResult Result { get; set; }

        public string InspectionContent { get; set; }

        public string ReportContent { get; set; }
        public DateTime InspectionTime { get; set; }

        public int ElapsedMilliseconds { get; set; }
    }
}
