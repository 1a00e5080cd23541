/*
 * Declares the callbacks DataBaseUpProcess raises for progress reports and for completion.
 */
using System.Collections.Concurrent;
using System.Timers;

namespace SCADA.CommonLib.Data
{
    public delegate void ProcessReportEventHandler(DataBaseUpProcess dbup);

    public delegate void ProcessCompletedEventHandler(DataBaseUpProcess dbup);
}
