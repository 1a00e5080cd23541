/*
 * Abstract product model that times one test cycle and tallies its results, with properties tagged
 * with Column names. Setting PN marks the status Running, calls the subclass's StartTest, restarts
 * the stopwatch and starts a 100 ms timer whose ticks raise TestTime change notifications.
 * Assigning TestResult updates the counters, stops timing, stamps TestDate and sets the status to
 * the result's name. The counters accumulate over every cycle run on the same instance.
 */
using System;
using System.Timers;

namespace SCADA.CommonLib.CommonModel
{
    /// <summary>
    /// 产品
    /// </summary>
    public abstract class Product : ObservableObject
    {
        private string _PN;

      
        /// <summary>
        /// The setter has no equality check, so reassigning the same PN still restarts timing.
        /// StartTest runs before sw.Restart, so its own duration is not counted in TestTime.
        /// </summary>
        [Column("ProductID_Str")]
        public string PN { get { return _PN; } set { _PN = value; OnPropertyChanged("PN"); StatusTitle = "Running"; StartTest(); sw.Restart(); tm.Start(); } }

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public Product()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the TestTime
            // notifications arrive off the caller's thread.
            tm.Elapsed += new System.Timers.ElapsedEventHandler(Tm_Elapsed);
        }
        /// <summary>
        /// 带PN的有参构造函数
        /// </summary>
        /// <param name="pn"></param>
        public Product(string pn) : this()
        {
            // This calls the abstract StartTest before the derived constructor body runs, so
            // overrides must not rely on fields that body sets.
            this.PN = pn;
        }

        /// <summary>
        /// 当测试开始时调用
        /// </summary>
        protected abstract void StartTest();
        private TestResult _testResult;

        [Column("TestResult_Int")]
        public TestResult TestResult
        {
            get => _testResult; set
            {
                _testResult = value;
                // Any assignment counts, including repeats and values other than OK or NG. For
                // example, OK, then NG, then another value gives TotalCount 3, OKCount 1 and
                // NGCount 1.
                TotalCount++;
                if (_testResult == SCADA.CommonLib.TestResult.OK)
                {
                    OKCount++;
                }
                else if (_testResult == SCADA.CommonLib.TestResult.NG)
                {
                    NGCount++;
                }
                /* 计时停止 */
                StopTest();
                StatusTitle = value.ToString();
                OnPropertyChanged("TestResult");
            }
        }

        /// <summary>
        /// 测试时间
        /// </summary>
        public DateTime TestDate { get;private set; }

        public void StopTest()
        {
            sw.Stop();
            tm.Stop();
            TestDate = DateTime.Now;
            // The counters have private auto-setters that raise nothing, so their changes are
            // announced here.
            OnPropertyChanged("TestTime");
            OnPropertyChanged("TotalCount");
            OnPropertyChanged("OKCount");
            OnPropertyChanged("NGCount");
            OnPropertyChanged("TestDate");
        }

        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        System.Timers.Timer tm = new System.Timers.Timer(100);
        private void Tm_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnPropertyChanged("TestTime");
        }

        [Column("TestTime_Dec")]
        public double TestTime { get => sw.ElapsedMilliseconds / 1000.0; }
        [Column("Qty_Int")]
        public int TotalCount { get; private set; }
        [Column("OKQty_Int")]
        public int OKCount { get; private set; }
        [Column("NGQty_Int")]
        public int NGCount { get; private set; }
        private string _StatusTitle;

        public string StatusTitle
        {
            get { return _StatusTitle; }
            // Only the PN and TestResult setters change the status.
            private set
            {
                _StatusTitle = value;
                OnPropertyChanged("StatusTitle");
            }
        }
        private int _NGCode;

        [Column("NGCode_Str")]
        public int NGCode { get => _NGCode; set { if (value != _NGCode) { _NGCode = value; OnPropertyChanged("NGCode"); } } }

        /// <summary>
        /// 设备
        /// </summary>
        private int _OrgId;
        [Column("OrgID_Int")]
        public int OrgId { get => this._OrgId; set { if (value != _OrgId) { this._OrgId = value; OnPropertyChanged("OrgId"); } } }
        private string _DeviceId;
        [Column("DeviceId_Str")]
        public string DeviceId { get => this._DeviceId; set { if (value != _DeviceId) { this._DeviceId = value; OnPropertyChanged("DeviceId"); } } }

        /// <summary>
        /// 采集参数
        /// </summary>
        private string _ParameterId;
        [Column("ParameterId_Str")]
        public string ParameterId { get => this._ParameterId; set { if (value != _ParameterId) { this._ParameterId = value; OnPropertyChanged("ParameterId"); } } }

        /// <summary>
        /// 夹具 
        /// </summary>
        private int _FixtureIndex;
        [Column("FixtureIndex_Index")]
        public int FixtureIndex { get => this._FixtureIndex; set { if (value != _FixtureIndex) { this._FixtureIndex = value; OnPropertyChanged("FixtureIndex"); } } }


    }
}
