/*
 * Gives a database config an id, which is a new GUID string unless one is assigned.
 */
using SCADA.CommonLib;
using System;

namespace SCADA_DAQ.Plugin.Machine.HDA
{
   public class DataBaseResource
    {
        public string Id { get; set; }=Guid.NewGuid().ToString();
        public DataBaseConfig DataBaseConfig { get; set; } = new DataBaseConfig();
    }
}
