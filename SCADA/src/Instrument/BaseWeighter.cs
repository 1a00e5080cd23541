/*
 * Simulated weighing-scale device. Its register set is a fixed table of three readings (weight,
 * tare weight, unit), three status bits with value tables (overload, mode, state) and four command
 * bits (clear tare, tare, print, zero), and the constructor copies that table into the listen
 * registers. Writing 1 to a command bit sends one ASCII letter over the link, waits half a second,
 * resets the bit and returns whether the send succeeded. A derived class such as Weighter parses
 * the scale's replies into the reading registers.
 */
using SCADA.Attr;
using SCADA.Comm;
using SCADA.DataDictionary;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;

namespace SCADA.Instrument
{
    public abstract class BaseWeighter : VirtualDevice
    {
        /// <summary>
        /// Each constant is used both as the key in the register dictionary and as that register's
        /// RegName, so the two always agree.
        /// </summary>
        protected const string WEIGHT = "Weight";
        protected const string TAREWEIGHT = "TareWeight";
        protected const string UNIT = "Unit";
        protected const string OVERLOAD = "OverLoad";
        protected const string MODEL = "Model";
        protected const string STATE = "State";
        protected const string CLEAR = "Clear";
        protected const string TARE = "Tare";
        protected const string PRINT = "Print";
        protected const string ZERO = "Zero";

        /// <summary>
        /// 虚拟设备父类
        /// </summary>
        /// <param name="comm">IComm</param>
        /// <param name="addr">模拟设备地址</param>
        protected BaseWeighter(IComm comm, int addr)
        {
            this.Comm = comm;
            DeviceAddress = addr;

            // GetRegisters is passed null and returns the full table; each entry is stored under
            // its name, so the listen set mirrors that table.
            foreach (var item in this.GetRegisters(null))
            {
                ListenReg[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// 写假寄存器(对仿真的寄存器赋值)
        /// </summary>
        /// <param name="regName"></param>
        /// <param name="params"></param>
        /// <returns></returns>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            // Only a write whose first parameter is 1 triggers a command. A 0, an empty or null
            // parameter list, or any register other than the four command bits returns true
            // without sending anything. For example, WriteReg("Tare", 1) sends the single byte
            // 'T'.
            if (@params is not null && @params.Length > 0 && @params[0] == 1)
            {
                if (regName == CLEAR)
                {
                    var res = this.Comm.SendBytes(new List<byte>() { (byte)'C' });
                    // Result blocks the caller through the 500 ms delay in ResetReg, so a command
                    // write takes at least half a second to return.
                    return ResetReg(regName, res).Result;
                }
                else if (regName == TARE)
                {
                    var res = this.Comm.SendBytes(new List<byte>() { (byte)'T' });
                    return ResetReg(regName, res).Result;
                }
                else if (regName == PRINT)
                {
                    var res = this.Comm.SendBytes(new List<byte>() { (byte)'P' });
                    return ResetReg(regName, res).Result;
                }
                else if (regName == ZERO)
                {
                    var res = this.Comm.SendBytes(new List<byte>() { (byte)'Z' });
                    return ResetReg(regName, res).Result;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Runs after a command byte is sent. It passes on the send result only if the register
        /// exists, and returns false otherwise.
        /// </summary>
        private async Task<bool> ResetReg(string regName, bool res)
        {
            // The delay keeps the command bit set for about half a second before it is reset.
            // ConfigureAwait(false) resumes on a pool thread, so the blocking Result in WriteReg
            // does not wait on a context it is holding.
            await Task.Delay(500).ConfigureAwait(false);
            if (ListenReg.TryGetValue(regName, out var reg))
            {
                // The bit is reset after the delay so the command register does not stay set after
                // the command.
                reg.ResetBit();
                return res;
            }
            return false;
        }

        /// <summary>
        /// 获取当前设备的相关寄存器
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, RegInfo> GetRegisters(string regNameRange)
        {
            // Whatever regNameRange is, the same ten registers come back, built as new objects on
            // each call.
            Dictionary<string, RegInfo> regs = new Dictionary<string, RegInfo>();

            // Value tables map a bit value to its label. Here 0 labels a steady reading and 1 a
            // dynamic one, for the State register below.
            var betweenBoilerDictionary = new List<DictionaryItem>()
            {
                new DictionaryItem()
                {
                    DictionaryName = "稳态",
                    DictionaryType = DictionaryType.ValueTable,
                    Key = 0,
                    Value = "稳态"
                },
                new DictionaryItem()
                {
                    DictionaryName = "稳态",
                    DictionaryType=DictionaryType.ValueTable,
                    Key = 1,
                    Value = "动态"
                }
            };

            // Maps mode 0 to gross weight and 1 to net weight, for the Model register.
            var overHeatDictionary = new List<DictionaryItem>()
            {
                new DictionaryItem()
                {
                    DictionaryName = "模式",
                    DictionaryType = DictionaryType.ValueTable,
                    Key = 0,
                    Value = "毛重"
                },
                new DictionaryItem()
                {
                    DictionaryName = "模式",
                    DictionaryType=DictionaryType.ValueTable,
                    Key = 1,
                    Value = "净重"
                }
            };

            // Maps 0 to normal and 1 to over range, for the OverLoad register.
            var combustibilityDictionary = new List<DictionaryItem>()
            {
                new DictionaryItem()
                {
                    DictionaryName = "过载状态",
                    DictionaryType = DictionaryType.ValueTable,
                    Key = 0,
                    Value = "正常"
                },
                new DictionaryItem()
                {
                    DictionaryName = "过载状态",
                    DictionaryType=DictionaryType.ValueTable,
                    Key = 1,
                    Value = "超量程"
                }
            };

            // The three readings use Float or String views and set no RegArea or Protocol, unlike
            // the bit registers below.
            regs.Add(WEIGHT, new RegInfo
            {
                RegName = WEIGHT,
                Comment = new RegAnnotation
                {
                    RegName = WEIGHT,
                    ViewType = RegViewType.Float,
                    Annotation = "重量"
                }
            });

            regs.Add(TAREWEIGHT, new RegInfo
            {
                RegName = TAREWEIGHT,
                Comment = new RegAnnotation
                {
                    RegName = TAREWEIGHT,
                    ViewType = RegViewType.Float,
                    Annotation = "皮重"
                }
            });

            regs.Add(UNIT, new RegInfo
            {
                RegName = UNIT,
                Comment = new RegAnnotation
                {
                    RegName = UNIT,
                    ViewType = RegViewType.String,
                    Annotation = "单位"
                }
            });

            // Bit registers name this device as their Protocol and carry the value table that
            // turns 0 or 1 into a label.
            regs.Add(OVERLOAD, new RegInfo
            {
                RegName = OVERLOAD,
                RegArea = RegArea.BitArea,
                Protocol = this,
                Comment = new RegAnnotation
                {
                    RegName = OVERLOAD,
                    ViewType = RegViewType.Default,
                    Annotation = "超量程",
                    DataDictionary = combustibilityDictionary
                }
            });

            regs.Add(MODEL, new RegInfo
            {
                RegName = MODEL,
                RegArea = RegArea.BitArea,
                Protocol = this,
                Comment = new RegAnnotation
                {
                    RegName = MODEL,
                    ViewType = RegViewType.Default,
                    Annotation = "模式",
                    DataDictionary = overHeatDictionary
                }
            });

            regs.Add(STATE, new RegInfo
            {
                RegName = STATE,
                RegArea = RegArea.BitArea,
                Protocol = this,
                Comment = new RegAnnotation
                {
                    RegName = STATE,
                    ViewType = RegViewType.Default,
                    Annotation = "状态",
                    DataDictionary = betweenBoilerDictionary
                }
            });

            // The four command bits start at 0 and have no value table; WriteReg treats a write of
            // 1 to them as a command.
            regs.Add(CLEAR, new RegInfo
            {
                RegName = CLEAR,
                RegArea = RegArea.BitArea,
                Protocol = this,
                Comment = new RegAnnotation
                {
                    RegName = CLEAR,
                    ViewType = RegViewType.Default,
                    Annotation = "清除皮重"
                },
                Value = 0
            });

            regs.Add(TARE, new RegInfo
            {
                RegName = TARE,
                RegArea = RegArea.BitArea,
                Protocol = this,
                Comment = new RegAnnotation
                {
                    RegName = TARE,
                    ViewType = RegViewType.Default,
                    Annotation = "去皮"
                },
                Value = 0
            });

            regs.Add(PRINT, new RegInfo
            {
                RegName = PRINT,
                RegArea = RegArea.BitArea,
                Protocol = this,
                Comment = new RegAnnotation
                {
                    RegName = PRINT,
                    ViewType = RegViewType.Default,
                    Annotation = "打印"
                },
                Value = 0
            });

            regs.Add(ZERO, new RegInfo
            {
                RegName = ZERO,
                RegArea = RegArea.BitArea,
                Protocol = this,
                Comment = new RegAnnotation
                {
                    RegName = ZERO,
                    ViewType = RegViewType.Default,
                    Annotation = "清零"
                },
                Value = 0
            });
            return regs;
        }

    }
}
