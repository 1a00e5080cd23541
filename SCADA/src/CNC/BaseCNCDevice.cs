/*
 * Defines the abstract base for CNC machine devices: it names a fixed set of register keys and, in
 * its constructor, stores the communication channel and adds each key to ListenReg with a RegInfo
 * whose annotation carries a view type, an empty unit and a display label. Each constant is
 * produced with nameof, so its string value equals its identifier, and that one string serves as
 * the ListenReg key, RegInfo.RegName and RegAnnotation.RegName. Writing is not supported at this
 * level: WriteReg answers false for every register, leaving any real write path to subclasses that
 * override it.
 */
namespace SCADA.CNC
{
    using System;
    using System.Collections.Concurrent;
    using SCADA.Comm;
    using SCADA.Drive;

    public abstract class BaseCNCDevice : VirtualDevice
    {
        /// <summary>
        /// Register keys for this class and its subclasses. Because each value is nameof its own
        /// field, renaming a field also changes the register name that anything looking registers
        /// up by string must use.
        /// </summary>
        internal const string SeriesNo = nameof(SeriesNo);
        internal const string MainProgram = nameof(MainProgram);
        internal const string Axes = nameof(Axes);
        internal const string ActFeedRate = nameof(ActFeedRate);
        internal const string MaxAxes = nameof(MaxAxes);
        internal const string Series = nameof(Series);
        internal const string Version = nameof(Version);
        internal const string CncType = nameof(CncType);
        internal const string CurrentProgram = nameof(CurrentProgram);
        internal const string CurrentRunMode = nameof(CurrentRunMode);
        internal const string Status = nameof(Status);
        internal const string Alarm = nameof(Alarm);
        internal const string Emergency = nameof(Emergency);
        internal const string OvFeedRate = nameof(OvFeedRate);
        internal const string OvSpindleSpeed = nameof(OvSpindleSpeed);
        internal const string ActSpindleSpeed = nameof(ActSpindleSpeed);
        internal const string PowerOnTime = nameof(PowerOnTime);
        internal const string AccumulateCuttingTime = nameof(AccumulateCuttingTime);
        internal const string CuttingTimePerCycle = nameof(CuttingTimePerCycle);       
        internal const string WorkTime = nameof(WorkTime);
        internal const string PartCount = nameof(PartCount);
        internal const string RequirePartCount = nameof(RequirePartCount);
        /// <summary>
        /// The key string is exactly "TotalpartCount", with a lower-case p, so lookups must use
        /// that spelling.
        /// </summary>
        internal const string TotalpartCount = nameof(TotalpartCount);
        internal const string AlarmMessage = nameof(AlarmMessage);
        internal const string ToolNumber = nameof(ToolNumber);

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseCNCDevice"/> class.
        /// </summary>
        /// <param name="comm">The comm.</param>
        protected BaseCNCDevice(IComm comm)
        {
            // The channel is stored as given, with no null check. The register setup below does
            // not use it.
            this.Comm = comm;
            // Every Add below follows one pattern: the key and both RegName fields come from the
            // same constant, Unit is empty, and Annotation holds the display label. Units such as
            // seconds appear only in the label text, never in Unit.
            this.ListenReg.Add(SeriesNo, new RegInfo { Comment = new RegAnnotation { RegName = SeriesNo, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "序列号" }, RegName = SeriesNo });
            this.ListenReg.Add(Series, new RegInfo { Comment = new RegAnnotation { RegName = Series, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "系列" }, RegName = Series });
            // Axes uses RegViewType.Default, while MaxAxes below is Int32.
            this.ListenReg.Add(Axes, new RegInfo { Comment = new RegAnnotation { RegName = Axes, ViewType = RegViewType.Default, Unit = string.Empty, Annotation = "当前控制轴数" }, RegName = Axes });
            this.ListenReg.Add(CncType, new RegInfo { Comment = new RegAnnotation { RegName = CncType, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "机床类型" }, RegName = CncType });
            this.ListenReg.Add(MaxAxes, new RegInfo { Comment = new RegAnnotation { RegName = MaxAxes, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "最大轴数" }, RegName = MaxAxes });
            this.ListenReg.Add(Version, new RegInfo { Comment = new RegAnnotation { RegName = Version, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "NC版本" }, RegName = Version });
            this.ListenReg.Add(CurrentRunMode, new RegInfo { Comment = new RegAnnotation { RegName = CurrentRunMode, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "当前模式" }, RegName = CurrentRunMode });
            this.ListenReg.Add(CurrentProgram, new RegInfo { Comment = new RegAnnotation { RegName = CurrentProgram, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "当前程序名称" }, RegName = CurrentProgram });
            this.ListenReg.Add(Status, new RegInfo { Comment = new RegAnnotation { RegName = Status, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "运行状态" }, RegName = Status });
            this.ListenReg.Add(Alarm, new RegInfo { Comment = new RegAnnotation { RegName = Alarm, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "报警" }, RegName = Alarm });
            // Emergency also uses Default. Its annotation lists the meanings of codes 0, 1 and 2,
            // so readers of this register should expect those integer values.
            this.ListenReg.Add(Emergency, new RegInfo { Comment = new RegAnnotation { RegName = Emergency, ViewType = RegViewType.Default, Unit = string.Empty, Annotation = "急停状态 0:正常 1:急停 2:复位" }, RegName = Emergency });
            // The override values are Float, and so is the actual feed rate, but the actual
            // spindle speed below is Int32.
            this.ListenReg.Add(OvFeedRate, new RegInfo { Comment = new RegAnnotation { RegName = OvFeedRate, ViewType = RegViewType.Float, Unit = string.Empty, Annotation = "预设进给率" }, RegName = OvFeedRate });
            this.ListenReg.Add(OvSpindleSpeed, new RegInfo { Comment = new RegAnnotation { RegName = OvSpindleSpeed, ViewType = RegViewType.Float, Unit = string.Empty, Annotation = "预设主轴转速" }, RegName = OvSpindleSpeed });
            this.ListenReg.Add(ActFeedRate, new RegInfo { Comment = new RegAnnotation { RegName = ActFeedRate, ViewType = RegViewType.Float, Unit = string.Empty, Annotation = "实际进给率" }, RegName = ActFeedRate });
            this.ListenReg.Add(ActSpindleSpeed, new RegInfo { Comment = new RegAnnotation { RegName = ActSpindleSpeed, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "实际主轴转速" }, RegName = ActSpindleSpeed });
            // The time registers hold seconds as Int32. int.MaxValue of 2,147,483,647 seconds is
            // about 68 years, so wrap-around is not a practical concern for these counters.
            this.ListenReg.Add(PowerOnTime, new RegInfo { Comment = new RegAnnotation { RegName = PowerOnTime, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "开机时间(秒)" }, RegName = PowerOnTime });
            this.ListenReg.Add(AccumulateCuttingTime, new RegInfo { Comment = new RegAnnotation { RegName = AccumulateCuttingTime, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "切削时间(秒)" }, RegName = AccumulateCuttingTime });
            this.ListenReg.Add(CuttingTimePerCycle, new RegInfo { Comment = new RegAnnotation { RegName = CuttingTimePerCycle, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "Cycle time(秒)" }, RegName = CuttingTimePerCycle });
            this.ListenReg.Add(WorkTime, new RegInfo { Comment = new RegAnnotation { RegName = WorkTime, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "加工时间(秒)" }, RegName = WorkTime });
            this.ListenReg.Add(PartCount, new RegInfo { Comment = new RegAnnotation { RegName = PartCount, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "工件数" }, RegName = PartCount });
            this.ListenReg.Add(RequirePartCount, new RegInfo { Comment = new RegAnnotation { RegName = RequirePartCount, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "需求工件数" }, RegName = RequirePartCount });
            this.ListenReg.Add(TotalpartCount, new RegInfo { Comment = new RegAnnotation { RegName = TotalpartCount, ViewType = RegViewType.Int32, Unit = string.Empty, Annotation = "总工件数" }, RegName = TotalpartCount });
            this.ListenReg.Add(AlarmMessage, new RegInfo { Comment = new RegAnnotation { RegName = AlarmMessage, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "报警内容" }, RegName = AlarmMessage });
            this.ListenReg.Add(ToolNumber, new RegInfo { Comment = new RegAnnotation { RegName = ToolNumber, ViewType = RegViewType.String, Unit = string.Empty, Annotation = "当前刀号" }, RegName = ToolNumber });
        }

        /// <summary>
        /// regName and params are ignored. The false literal converts implicitly to
        /// ExecuteResult&lt;bool&gt;, so any write through a device that does not override this
        /// method reports failure.
        /// </summary>
        public override ExecuteResult<bool> WriteReg(string regName, params int[] @params)
        {
            return false;
        }
    }
}
