/*
 * Driver for an AN96616FM safety tester polled over a serial port. It exposes grounding,
 * insulation, puncture, leak, power, start and direct-puncture readings as listen registers, plus
 * a text instrument status. Each scan sends an ASCII poll built from the three-digit address and
 * accepts only a reply of exactly 193 characters ending in '}'. The run-state character near the
 * end of the reply is decoded on every accepted reply. The seven 23-character result groups are
 * parsed only on the scan where the state moves from Testing to Finish, and that scan also raises
 * TestFinish. The AN96616RunState property keeps the last seen state between scans so that this
 * transition can be detected.
 */
using SCADA.Comm;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace SCADA.Instrument.Ainuo
{
    [DisplayName("艾诺 AN96616FM"), Description("艾诺 AN96616FM,默认串口通信,参数 9600,N,8,1")]
    [SCADA.Attr.DefaultCommWay(typeof(SerialComm), PortName = "COM1", BaudRate = 9600, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One)]
    public class AN96616FM : BaseDevice
    {
        public event EventHandler<EventArgs> TestFinish;

        public AN96616FM(IComm comm, int address) : base()
        {
            // Registers are keyed by RegName, and OnScan writes them by the same literal keys, so
            // a rename must change both places; the grounding registers are filled from type-1
            // groups.
            this.ListenReg.Add("GroundingAmps", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "A",
                    Annotation = "接地电流"
                },
                RegName = "GroundingAmps"
            });

            this.ListenReg.Add("GroundingResistance", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "mΩ",
                    Annotation = "接地电阻"
                },
                RegName = "GroundingResistance"
            });

            // Each *Result register receives the last character of its group as an integer,
            // groupInt[7].
            this.ListenReg.Add("GroundingResult", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Default,
                    Unit = "",
                    Annotation = "接地结果 0 未判断 1 OK  2 NG 3 PT 4 NG"
                },
                RegName = "GroundingResult"
            });

            // Insulated registers are filled from type-2 groups.
            this.ListenReg.Add("InsulatedVoltage", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "V",
                    Annotation = "绝缘电压"
                },
                RegName = "InsulatedVoltage"
            });

            this.ListenReg.Add("InsulatedResistance", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "MΩ",
                    Annotation = "绝缘电阻"
                },
                RegName = "InsulatedResistance"
            });

            this.ListenReg.Add("InsulatedResult", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Default,
                    Unit = "",
                    Annotation = "绝缘结果 0 未判断 1 OK  2 NG 3 PT 4 NG"
                },
                RegName = "InsulatedResult"
            });

            // Puncture registers are filled from type-3 groups.
            this.ListenReg.Add("PunctureVoltage", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "V",
                    Annotation = "耐压电压"
                },
                RegName = "PunctureVoltage"
            });

            this.ListenReg.Add("PunctureAmps", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "mA",
                    Annotation = "耐压电流"
                },
                RegName = "PunctureAmps"
            });

            this.ListenReg.Add("PunctureResult", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Default,
                    Unit = "",
                    Annotation = "耐压结果 0 未判断 1 OK  2 NG 3 PT 4 NG"
                },
                RegName = "PunctureResult"
            });

            // Leak registers are filled from type-4 groups.
            this.ListenReg.Add("LeakVoltage", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "V",
                    Annotation = "泄漏电压"
                },
                RegName = "LeakVoltage"
            });

            this.ListenReg.Add("LeakAmps", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "mA",
                    Annotation = "泄漏电流"
                },
                RegName = "LeakAmps"
            });

            this.ListenReg.Add("LeakResult", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Default,
                    Unit = "",
                    Annotation = "泄漏结果 0 未判断 1 OK  2 NG 3 PT 4 NG"
                },
                RegName = "LeakResult"
            });

            // Voltage, Amps, Power, PowerFactor and PowerResult are filled from type-5 groups, the
            // only type that uses four fields.
            this.ListenReg.Add("Voltage", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "V",
                    Annotation = "电压"
                },
                RegName = "Voltage"
            });

            this.ListenReg.Add("Amps", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "A",
                    Annotation = "电流"
                },
                RegName = "Amps"
            });

            this.ListenReg.Add("Power", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "W",
                    Annotation = "功率"
                },
                RegName = "Power"
            });

            this.ListenReg.Add("PowerFactor", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "",
                    Annotation = "功率因素"
                },
                RegName = "PowerFactor"
            });

            this.ListenReg.Add("PowerResult", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Default,
                    Unit = "",
                    Annotation = "功率结果 0 未判断 1 OK  2 NG 3 PT 4 NG"
                },
                RegName = "PowerResult"
            });

            // Start registers are filled from type-6 groups.
            this.ListenReg.Add("StartVoltage", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "V",
                    Annotation = "启动电压"
                },
                RegName = "StartVoltage"
            });

            this.ListenReg.Add("StartAmps", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "A",
                    Annotation = "启动电流"
                },
                RegName = "StartAmps"
            });

            this.ListenReg.Add("StartResult", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Default,
                    Unit = "",
                    Annotation = "启动结果 0 未判断 1 OK  2 NG 3 PT 4 NG"
                },
                RegName = "StartResult"
            });

            // DirectPuncture registers are filled from type-7 groups.
            this.ListenReg.Add("DirectPunctureVoltage", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "V",
                    Annotation = "直流耐压电压"
                },
                RegName = "DirectPunctureVoltage"
            });

            this.ListenReg.Add("DirectPunctureAmps", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Float,
                    Unit = "V",
                    Annotation = "直流耐压电流"
                },
                RegName = "DirectPunctureAmps"
            });
            this.ListenReg.Add("DirectPunctureResult", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.Default,
                    Unit = "",
                    Annotation = "直耐结果 0 未判断 1 OK  2 NG 3 PT 4 NG"
                },
                RegName = "DirectPunctureResult"
            });

            // InstrumentStatus is the only string register; it can change on every 193-character
            // reply, not just when a test finishes.
            this.ListenReg.Add("InstrumentStatus", new RegInfo()
            {
                Comment = new RegAnnotation()
                {
                    ViewType = RegViewType.String,
                    Unit = "",
                    Annotation = "仪器状态"
                },
                RegName = "InstrumentStatus"
            });


            // The address goes into the poll text with at least three digits, so a value above 999
            // prints more digits and lengthens the poll.
            this.DeviceAddress = address;
            this.Comm = comm;
            // With no comm object the read in OnScan yields null, so every scan returns false.
            if (comm != null)
            {
                comm.ConnectStateChanged += Comm_ConnectStateChanged;
            }
        }

        private void Comm_ConnectStateChanged(object sender, ConnectStateChangedEventArgs e)
        {

        }

        /// <summary>
        /// int.Parse throws for non-numeric address text, so construction fails instead of using a
        /// default address.
        /// </summary>
        public AN96616FM(IComm comm, string address) : this(comm, int.Parse(address))
        {

        }

        private AN96616RunState _AN96616RunState;
        /// <summary>
        /// Last run state seen by OnScan; the setter raises a property-change notification only
        /// when the value differs, and OnScan compares the new state against it before overwriting
        /// it.
        /// </summary>
        private AN96616RunState AN96616RunState
        {
            get => _AN96616RunState;
            set
            {
                if (value != _AN96616RunState)
                {
                    _AN96616RunState = value;
                    OnPropertyChanged("AN96616RunState");
                }
            }
        }

        protected override bool OnScan()
        {
            // For address 1 the poll text is "{001000}"; the reply is read until a '}' byte
            // arrives.
            var readBytes = this.Comm?.ReadBytes($"{{{DeviceAddress:D3}000}}".ToByteList(),
                new ResponseInfo(ResponseType.EndFlag) { EndFlags = new byte[] { (byte)'}' } });

            //如果没有读到193个字符则读取失败
            if (readBytes?.Count == 193)
            {
                // The reply bytes become one string, and every position used below is a fixed
                // character offset into it; the state character is the fourth from the end, index
                // 189 of 193.
                var dataStr = readBytes.ListToString();
                //解析运行状态
                var stateStr = dataStr.Substring(dataStr.Length - 4, 1);
                // A '?' in the state position is reported as the password-entry state and ends the
                // scan as a success, without touching the readings or the stored run state.
                if (stateStr != "?")
                {
                    // Any other character must be a digit, because int.Parse throws otherwise; the
                    // digit is cast straight to the enum, and a value with no case below leaves
                    // InstrumentStatus unchanged.
                    var state = (AN96616RunState)int.Parse(stateStr);
                    switch (state)
                    {
                        case AN96616RunState.GroupSetting: ListenReg["InstrumentStatus"].StringValue = "设置测试组"; break;
                        case AN96616RunState.Testing: ListenReg["InstrumentStatus"].StringValue = "正在测试"; break;
                        case AN96616RunState.Finish: ListenReg["InstrumentStatus"].StringValue = "测试结束"; break;
                        case AN96616RunState.Setting: ListenReg["InstrumentStatus"].StringValue = "设置仪器"; break;
                        case AN96616RunState.Standby: ListenReg["InstrumentStatus"].StringValue = "待机状态"; break;
                    }
                    // Only the scan that sees Finish right after Testing goes on to parse results.
                    // Every other case, including Finish seen again on later scans, stores the
                    // state and returns true, so results are published and TestFinish raised once
                    // per Testing-to-Finish change.
                    if (this.AN96616RunState == AN96616RunState.Testing && state == AN96616RunState.Finish)
                    {
                        this.AN96616RunState = state;
                    }
                    else
                    {
                        this.AN96616RunState = state;
                        return true;
                    }
                }
                else
                {
                    ListenReg["InstrumentStatus"].StringValue = "?密码输入状态";
                    return true;
                }

                //解析寄存器
                List<string> resultSplitList = new List<string>();
                // Each inner list holds 8 numbers: [0] test type, [1] to [5] the five
                // four-character fields, [6] the unit digit and [7] the judgement digit.
                List<List<int>> resultIntList = new List<List<int>>();
                
                //解析1,2,3,4,5,6,7共7组数据
                for (int i = 0; i < 7; i++)
                {
                    // Groups are 23 characters each, starting at index 5, so group i covers
                    // characters 5+23i to 27+23i and the seventh group ends at index 165.
                    var curGroupStr = dataStr.Substring(5 + i * 23, 23);
                    resultSplitList.Add(curGroupStr);

                    // Type, unit and judgement are single characters read with int.Parse, which
                    // throws on a non-digit.
                    List<int> curGroupInt = new List<int>();
                    //检测类型
                    curGroupInt.Add(int.Parse(curGroupStr.Substring(0, 1)));
                    for (int j = 0; j < 5; j++)
                    {
                        // Field j starts at offset 1+4j within the group, giving offsets 1, 5, 9,
                        // 13 and 17.
                        var subStr = curGroupStr.Substring(1 + j * 4, 4);
                        // The field is exactly four characters, so this matches only when all four
                        // are digits; for example "0123" gives 123.
                        if (Regex.IsMatch(subStr, @"\d{4}"))
                        {
                            curGroupInt.Add(int.Parse(subStr));
                        }
                        else
                        {
                            //后四位中可能存在小数点 111.也是数值,尝试去小数点取值
                            var str = Regex.Match(subStr, @"\d{1,}").Value;
                            // Fields that are not all digits are handled only when the first digit
                            // run is 3 long. In that case that run is stored as the value. Every
                            // other form is stored as 0 and traced.
                            if (str.Length == 3)
                            {
                                // For example "111." and ".250" give 111 and 250, while "1.25"
                                // gives 0 because its first digit run "1" is too short.
                                curGroupInt.Add(int.Parse(str));
                            }
                            else
                            {
                                curGroupInt.Add(0);
                                Trace.TraceError($"{subStr} int parse fail");
                            }
                        }
                    }
                    //单位
                    curGroupInt.Add(int.Parse(curGroupStr.Substring(21, 1)));
                    //判定
                    curGroupInt.Add(int.Parse(curGroupStr.Substring(22, 1)));
                    resultIntList.Add(curGroupInt);
                }

                // Groups are applied in reply order: a group whose type is not 1 to 7 writes
                // nothing, and if two groups share a type the later one wins. Registers whose type
                // is absent from the reply keep their previous values.
                foreach (var groupInt in resultIntList)
                {
                    if (groupInt[0] == 1)
                    {
                        // Grounding field 1 is in hundredths and field 2 in tenths, so 2500 gives
                        // 25.00 A and 0123 gives 12.3 mΩ.
                        ListenReg["GroundingAmps"].Float = groupInt[1] / 100.0f;
                        ListenReg["GroundingResistance"].Float = groupInt[2] / 10.0f;
                        ListenReg["GroundingResult"].Value = groupInt[7];
                    }
                    else if (groupInt[0] == 2)
                    {
                        // Insulated voltage is stored as read, and resistance is in tenths, so
                        // 5000 gives 500.0 MΩ.
                        ListenReg["InsulatedVoltage"].Float = groupInt[1];
                        ListenReg["InsulatedResistance"].Float = groupInt[2] / 10.0f;
                        ListenReg["InsulatedResult"].Value = groupInt[7];
                    }
                    else if (groupInt[0] == 3)
                    {
                        // Puncture voltage is stored as read, and current is in hundredths, so
                        // 0150 gives 1.50 mA.
                        ListenReg["PunctureVoltage"].Float = groupInt[1];
                        ListenReg["PunctureAmps"].Float = groupInt[2] / 100.0f;
                        ListenReg["PunctureResult"].Value = groupInt[7];
                    }
                    else if (groupInt[0] == 4)
                    {
                        // Leak voltage is in tenths and current in thousandths, so 2200 gives
                        // 220.0 V and 0350 gives 0.350 mA.
                        ListenReg["LeakVoltage"].Float = groupInt[1] / 10.0f;
                        ListenReg["LeakAmps"].Float = groupInt[2] / 1000.0f;
                        ListenReg["LeakResult"].Value = groupInt[7];
                    }
                    else if (groupInt[0] == 5)
                    {
                        // Voltage and power are in tenths, current and power factor in
                        // thousandths; for example a power-factor field 0985 gives 0.985.
                        ListenReg["Voltage"].Float = groupInt[1] / 10.0f;
                        ListenReg["Amps"].Float = groupInt[2] / 1000.0f;
                        ListenReg["Power"].Float = groupInt[3] / 10.0f;
                        ListenReg["PowerFactor"].Float = groupInt[4] / 1000.0f;
                        ListenReg["PowerResult"].Value = groupInt[7];
                    }
                    else if (groupInt[0] == 6)
                    {
                        // Start voltage is in tenths and current in hundredths, so 2200 gives
                        // 220.0 V and 0450 gives 4.50 A.
                        ListenReg["StartVoltage"].Float = groupInt[1] / 10.0f;
                        ListenReg["StartAmps"].Float = groupInt[2] / 100.0f;
                        ListenReg["StartResult"].Value = groupInt[7];
                    }
                    else if (groupInt[0] == 7)
                    {
                        // Direct-puncture fields are stored unscaled.
                        ListenReg["DirectPunctureVoltage"].Float = groupInt[1];
                        ListenReg["DirectPunctureAmps"].Float = groupInt[2];
                        ListenReg["DirectPunctureResult"].Value = groupInt[7];
                    }                   
                }
                // Raised with null event arguments after every group has been written, so handlers
                // see the complete set of results from this test.
                TestFinish?.Invoke(this, null);
                return true;
            }
            else
            {
                // No reply, or a reply of any length other than 193, fails the scan and leaves all
                // registers unchanged.
                return false;
            }           
        }

        /// <summary>
        /// Returns success for any register without sending anything to the instrument.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return true;
        }
    }
}
