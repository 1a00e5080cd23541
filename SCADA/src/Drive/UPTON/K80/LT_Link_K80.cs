/*
 * Drives a leak tester over a serial link. The constructor registers float registers for test
 * parameters and measurements, plus two in-memory string registers. Start runs one test cycle:
 * under a lock on the comm object it calls OnStart and, on success, marks the running register,
 * clears the process data and launches a background task. That task reads CR LF terminated text
 * lines. Lines starting with "TestResult" end the cycle by updating registers and raising
 * TestCompleted. Every other line is parsed as a process-data sample.
 */
using SCADA.Attr;
using SCADA.Comm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using System.Threading.Tasks;

namespace SCADA.Drive.UPTON.K80
{
    /// <summary>
    /// Default link settings are serial at 115200 baud, 8 data bits, one stop bit and even parity.
    /// </summary>
    [DisplayName("阿普顿(K80)")]
    [Description("此协议支持安普顿K80s")]
    [DefaultCommWay(typeof(SerialComm),BaudRate = 115200, DataBits = 8, StopBits = System.IO.Ports.StopBits.One, Parity = System.IO.Ports.Parity.Even)]
    public class LT_Link_K80 : BaseLT_Link
    {
        /// <summary>
        /// Holds the last parsed result; Start does not clear it, so it keeps the previous run's
        /// value until a new result line arrives.
        /// </summary>
        private LT_Link_K80TestResult _TestResult;

        /// <summary>
        /// Raised once for each Start call, on whichever exit path is taken; inside the background
        /// task the failure paths pass null instead of event args.
        /// </summary>
        public event EventHandler<LT_LinkTestCompletedEventArgs<LT_Link_K80TestResult, LT_Link_K80ProcessData>> TestCompleted;
        /// <summary>
        /// Raised on the background task's thread, once per sample line that parses without error.
        /// </summary>
        public event EventHandler<LT_LinkProcessDataReceivedEventArgs<LT_Link_K80ProcessData>> ProcessDataReceived;

        /// <summary>
        /// Registers the device's parameter and measurement registers and then ties every register
        /// in ListenReg to this protocol instance.
        /// </summary>
        public LT_Link_K80(IComm comm, int addr) : base(comm, addr)
        {
           
            // Timing entries carry the unit "S". Press and Leak share address 0x00; in this class
            // their values are set from parsed result lines.
            foreach (var i in new List<LTRegInfo>
            {
                new LTRegInfo
                {
                    RegName = "SrcPressLowLimit",
                    Address=0x10,
                    Desc="气源压力下限",
                },
                new LTRegInfo
                {
                    RegName = "SrcPressSet",
                    Address=0x11,
                    Desc="气源设置压力",
                },
                new LTRegInfo
                {
                    RegName = "SrcPressHiLimit",
                    Address=0x12,
                    Desc="气源测试上限",
                },
                 new LTRegInfo
                {
                    RegName = "PressLowLimit",
                    Address=0x20,
                    Desc="判定压力下限",
                },
                 new LTRegInfo
                {
                    RegName = "PressHiLimit",
                    Address=0x21,
                    Desc="判定压力上限",
                },
                 new LTRegInfo
                 {
                     RegName = "LeakLow",
                     Address = 0x26,
                     Desc = "检测泄漏下限"
                 },
                 new LTRegInfo
                 {
                     RegName = "LeakHi",
                     Address = 0x27,
                     Desc = "检测泄漏上限"
                 },
                new LTRegInfo
                {
                    RegName = "PreChargetime",
                    Unit="S",
                    Address=0x04,
                    Desc="预充气时间",
                },
                new LTRegInfo
                {
                    RegName = "Chargetime",
                    Unit="S",
                    Address=0x05,
                    Desc="充气时间",
                },
                new LTRegInfo
                {
                    RegName = "Balancetime",
                    Unit="S",
                    Address=0x06,
                    Desc="平衡时间",
                },
                new LTRegInfo
                {
                    RegName = "Stabilizationtime",
                    Unit="S",
                    Address=0x0A,
                    Desc="稳定时间",
                },
                new LTRegInfo
                {
                    RegName = "Testtime",
                    Unit="S",
                    Address=0x07,
                    Desc="测试时间",
                },
                new LTRegInfo
                {
                    RegName = "DisChargetime",
                    Unit="S",
                    Address=0x08,
                    Desc="排气时间",
                },new LTRegInfo
                {
                    RegName = "Press",
                    Address=0x00,
                    Desc="检测压力",
                },
                new LTRegInfo
                {
                    RegName = "Leak",
                    Address=0x00,
                    Desc="泄漏率",
                },


            })
            {
                // Each entry becomes a float-viewed register keyed by its name, with the unit and
                // description carried into its annotation.
                ListenReg.Add(i.RegName, new RegInfo
                {
                    RegName = i.RegName,
                    Address = i.Address,
                    Comment = new RegAnnotation { Variable=i.RegName,ViewType= RegViewType.Float,Unit = i.Unit, Annotation = i.Desc },
                }
                    );
            }
            
           
            // Memory register holding the raw text of the most recent sample line.
            ListenReg.Add("CurrentProcessData", new RegInfo
            {
                RegName = "CurrentProcessData",
                RegKind = RegKind.Memnory,
                Comment = new RegAnnotation { Variable = "CurrentProcessData",RegKind=RegKind.Memnory, ViewType = RegViewType.String, Annotation = "过程数据" },
            });
            // Memory register holding the raw text of the most recent result line.
            ListenReg.Add("TestResult", new RegInfo
            {
                RegName = "TestResult",
                RegKind = RegKind.Memnory,
                Comment = new RegAnnotation { Variable = "TestResult",RegKind=RegKind.Memnory, ViewType = RegViewType.String, Annotation = "测试结果" },
            });
            // Sets the owning protocol on every register present at this point, not only the ones
            // added above.
            foreach (var i in ListenReg)
            {
                i.Value.Protocol= this;
            }
        }
        /// <summary>
        /// The address text goes through int.Parse, so non-numeric input throws before any register
        /// is created.
        /// </summary>
        public LT_Link_K80(IComm comm, string addr) : this(comm, int.Parse(addr))
        {

        }

        /// <summary>
        /// Samples of the current run. The same list instance is handed to TestCompleted handlers,
        /// so a later Start clears the list those handlers still hold.
        /// </summary>
        private List<LT_Link_K80ProcessData> _ProcessData = new List<LT_Link_K80ProcessData>();
        public List<LT_Link_K80ProcessData> ProcessData
        {
            get
            {
                return _ProcessData;
            }

            set
            {
                // Change notification fires only when a different list instance is assigned, not
                // when items are added or cleared.
                if (value != _ProcessData)
                {
                    _ProcessData = value;
                    OnPropertyChanged("ProcessData");
                }
            }
        }
        /// <summary>
        /// Returns true once the reader task is launched; the test outcome arrives later through
        /// TestCompleted.
        /// </summary>
        public override bool Start()
        {
            // The lock covers only OnStart and launching the task; the read loop runs after the
            // lock is released.
            lock (Comm)
            {

                if (OnStart())
                {
                    ListenReg[Tag_RUNNING].Value = 1;
                    ProcessData.Clear();

                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            while (true)
                            {
                                // Blocks until a CR LF terminated line is read; a null return ends
                                // the loop as "no result received".
                                List<byte> bs= Comm.ReadBytes(new ResponseInfo( ResponseType.EndFlag){ EndFlags=new byte[]{0x0D,0x0A}});
                                if (bs == null)
                                {
                                    break;
                                }
                                // Trim strips the line terminator and surrounding whitespace, so
                                // StartsWith and Split see only the payload.
                                string s = bs.ListToString().Trim();
                               
                                if (ListenReg[Tag_DEBUG].Value == 1) //启用调试则显示收到的数据
                                {
                                    Log.Info("数据报告:" + s);
                                }
                                if (s.StartsWith("TestResult"))//测试结果
                                {
                                    // The result line is split on single spaces. Tokens 2 and 3
                                    // are joined as date and time, 4 and 5 are enum names, 6 and 8
                                    // are decimals, and 7 and 9 are their units. A doubled space
                                    // shifts every index. A parse failure here is not caught
                                    // locally, so it ends the task through the outer catch.
                                    string[] ss = s.Split(new char[] { ' ' });
                                    var tr = new LT_Link_K80TestResult
                                    {
                                        Group = ss[1],
                                        Timestamp = DateTime.Parse(ss[2] + " " + ss[3]),
                                        ResultType = (LT_LinkResultType)Enum.Parse(typeof(LT_LinkResultType), ss[4]),
                                        WorkMode = (LT_Link_K80WorkModel)Enum.Parse(typeof(LT_Link_K80WorkModel), ss[5]),
                                        Press = decimal.Parse(ss[6]),
                                        PressUnit = ss[7],
                                        Value = decimal.Parse(ss[8]),
                                        ValueUnit = ss[9]
                                    };
                                    TestResult = tr;
                                    // Pressure is taken from every result line, whatever the work
                                    // mode.
                                    ListenReg["Press"].Float = (float)tr.Press;
                                    ListenReg["Press"].Comment.Unit = tr.PressUnit;
                                    ListenReg["Press"].LastUpdateTime = DateTime.Now;

                                    // Leak is updated only in DPD or VDPD mode; in other modes it
                                    // keeps its previous value.
                                    if (tr.WorkMode == LT_Link_K80WorkModel.DPD || tr.WorkMode == LT_Link_K80WorkModel.VDPD)
                                    {
                                        ListenReg["Leak"].Float = (float)tr.Value;
                                        ListenReg["Leak"].Comment.Unit = tr.ValueUnit;
                                        ListenReg["Leak"].LastUpdateTime = DateTime.Now;
                                    }
                                    ListenReg["TestResult"].LastUpdateTime = DateTime.Now;
                                    ListenReg["TestResult"].StringValue = s;


                                    // Running is cleared before the event is raised, so handlers
                                    // already see the device as idle.
                                    ListenReg[Tag_RUNNING].Value = 0;

                                    TestCompleted?.Invoke(this, new LT_LinkTestCompletedEventArgs<LT_Link_K80TestResult, LT_Link_K80ProcessData>
                                    {
                                        Result = TestResult,
                                        ProcessData = ProcessData
                                    });
                                    Log.Info("检测完成," + s);
                                    // Leaves the task directly, skipping the "no result" handling
                                    // after the loop.
                                    return;
                                }
                                else
                                {
                                    // Sample layout: token 0 is the sensor type with colons
                                    // removed, then pressure, unit and stage. Token 4 is the
                                    // remaining time and token 5 the test time, in that order. A
                                    // malformed line is only logged and skipped, and the loop
                                    // keeps reading.
                                    var ss = s.Split(new char[] { ' ' });
                                    try
                                    {
                                        var pd = new LT_Link_K80ProcessData
                                        {
                                            SensorType = (LT_LinkSensorType)Enum.Parse(typeof(LT_LinkSensorType), ss[0].Replace(":", "")),
                                            Press = decimal.Parse(ss[1]),
                                            PressUnit = ss[2],
                                            Stage = ss[3],
                                            TestTime = decimal.Parse(ss[5]),
                                            RemaindTime = decimal.Parse(ss[4])
                                        };
                                        ProcessData.Add(pd);
                                        ListenReg["CurrentProcessData"].LastUpdateTime = DateTime.Now;
                                        ListenReg["CurrentProcessData"].StringValue = s;
                                        ProcessDataReceived?.Invoke(this, new LT_LinkProcessDataReceivedEventArgs<LT_Link_K80ProcessData> { ProcessData=pd});
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error($"{e}");
                                    }
                                }
                            }
                            // Reached only when a read returned null before any result line
                            // arrived.
                            Log.Error("没有收到检测结果");
                            ListenReg[Tag_RUNNING].Value = 0;
                            TestCompleted?.Invoke(this, null);
                        }
                        catch (Exception e)
                        {
                            // Any exception outside the per-sample try, such as a bad result line,
                            // clears running and reports completion with null args.
                            ListenReg[Tag_RUNNING].Value = 0;
                            Trace.WriteLine(e.ToString());
                            TestCompleted?.Invoke(this, null);
                        }

                    });
                    return true;
                }
                // When OnStart fails, the device is stopped and TestCompleted is raised with the
                // default value of the args type before returning false.
                Stop();
                TestCompleted?.Invoke(this, default(LT_LinkTestCompletedEventArgs<LT_Link_K80TestResult, LT_Link_K80ProcessData>));
                return false;
            }
        }

        /// <summary>
        /// Assigned from the background task when a result line is parsed, so its change
        /// notification runs on that task's thread.
        /// </summary>
        public LT_Link_K80TestResult TestResult
        {
            get
            {
                return _TestResult;
            }

            set
            {
                if (value != _TestResult)
                {
                    _TestResult = value;
                    OnPropertyChanged("TestResult");

                }
            }
        }
    }
}
