/*
 * Extends the PLC machine with register dictionaries keyed by register name: input and output
 * caches that GetData reads, and a write buffer that SetData fills. A background thread started by
 * the constructor groups the write buffer by register area and writes each complete group through
 * the protocol. It sleeps the device's poll rate between passes until the device is disposed.
 * SetData only updates names already in the write buffer, so entries must exist there before
 * values can be queued.
 */
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SCADA_DAQ.Plugin.Machine.Device
{
    /// <summary>
    ///为PLC 提供一个读取缓存、写入缓存
    /// </summary>
    [DisplayName("简单IO设备")]
    public class BaseIODevice : BasePLCMachine
    {
        /// <summary>
        /// IO 输出缓存
        /// </summary>
        public Dictionary<string, RegInfo> OutPutRegister = new Dictionary<string, RegInfo>();
        /// <summary>
        /// IO输入缓存
        /// </summary>
        public Dictionary<string, RegInfo> InPutRegister = new Dictionary<string, RegInfo>();
        /// <summary>
        /// Io 写入队列
        /// </summary>
        public  Dictionary<string, RegInfo> WriteBuffer = new Dictionary<string, RegInfo>();
        public BaseIODevice(string id) : base(id)
        {
            // Looks up the device config by the id passed to the base constructor; its PollRate,
            // captured here, sets the loop delay.
            var tempDevcieItem = MachineServer.GetInstance().Config.GetDeviceConfigByUid(id);
            DeviceConfig = tempDevcieItem;

            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                while (!IsDisposed)
                {
                    try
                    {
                        foreach (var dataTableGroupByRegName in WriteBuffer.Values.ToLookup(t => t.RegArea.AreaName))
                        {
                            var allValue = dataTableGroupByRegName.Select(t => t.Value);
                            // A whole area is skipped while any of its registers has no value, so
                            // this loop writes only complete areas.
                            if (allValue.Any(t => !t.HasValue))
                            {
                                continue;
                            }
                            // Writes all of the area's values in one call, addressed by the
                            // RegName of the group's first entry, in dictionary order.
                            if (!BaseProtocol.WriteReg(dataTableGroupByRegName.First().RegName, allValue.Select(t => t.Value).ToArray()))
                            {
                                Log.Error("IO 同步时写入错误");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the error, and the loop carries on after the usual sleep.
                        Log.Error(ex);
                    }
                    System.Threading.Thread.Sleep(tempDevcieItem.PollRate);
                }
            })) { IsBackground = true }.Start();



           
        }


        /// <summary>
        /// Checks inputs before outputs, so a name present in both returns the input value. An
        /// unknown name logs an error and returns null, and a known register with no value also
        /// yields null.
        /// </summary>
        public int? GetData(string regName)
        {
            if (InPutRegister.ContainsKey(regName))
            {
                return InPutRegister[regName].Value;
            }
            else if (OutPutRegister.ContainsKey(regName))
            {
                return OutPutRegister[regName].Value;
            }
            else
            {
                Log.Error("regName 不存在");
                return null;
            }
        }

        /// <summary>
        /// Changes only the value of an existing write-buffer entry, which the background thread
        /// sends on its next pass; unknown names are logged and ignored.
        /// </summary>
        public void SetData(string regName, int data)
        {
            if (WriteBuffer.ContainsKey(regName))
            {
                WriteBuffer[regName].Value = data;
            }
            else
            {
                Log.Error("regName 不存在");
            }
        }

    }
}
