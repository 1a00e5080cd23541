using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Helper;
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.CommonLib
{
    public class CopySource
    {
        public string Name { get; set; }
        public CopyChild Child { get; set; }
        public List<CopyChild> Items { get; set; }
    }

    public class CopyChild
    {
        public int Value { get; set; }
    }

    public class CopyTarget
    {
        public string NAME { get; set; }
        public CopyChild Child { get; set; }
        public string OnlyInTarget { get; set; }
    }

    public class UtilityTests
    {
        [Fact]
        public void AdvanceTimerRunsWithoutOverlapAndStopsOnDispose()
        {
            var running = 0;
            var overlaps = 0;
            var runs = 0;
            var timer = new AdvanceTimer(() =>
            {
                if (Interlocked.Increment(ref running) > 1) Interlocked.Increment(ref overlaps);
                Interlocked.Increment(ref runs);
                Thread.Sleep(30);
                Interlocked.Decrement(ref running);
            }, "test", 10);
            var end = DateTime.Now.AddSeconds(5);
            while (runs < 3 && DateTime.Now < end) Thread.Sleep(10);
            timer.Dispose();
            Thread.Sleep(200);
            var afterDispose = runs;
            Thread.Sleep(300);
            Assert.True(afterDispose >= 3, $"runs {afterDispose}");
            Assert.Equal(0, overlaps);
            Assert.Equal(afterDispose, runs);
        }

        [Fact]
        public void AdvanceTimerDisposedBeforeItsDelayedStartStaysOff()
        {
            var runs = 0;
            var timer = new AdvanceTimer(() => Interlocked.Increment(ref runs), "delayed", 20, 150);
            timer.Dispose();
            Thread.Sleep(400);
            Assert.Equal(0, runs);
            Assert.False(timer.Timer.Enabled);
        }

        [Fact]
        public void ShiftCalendarAndDateRangesFollowTheServerDate()
        {
            var schedual = Schedual.Instance;
            var before = schedual.ServerDate;
            // updated every second; a busy thread pool may run the timer late
            for (var end = DateTime.Now.AddSeconds(10); schedual.ServerDate <= before && DateTime.Now < end;)
                Thread.Sleep(100);
            Assert.True(schedual.ServerDate > before, "ServerDate is kept current");

            // Default shifts: 07:30-19:30 day, 19:30-07:30 night; the factory day starts at 07:30.
            var now = schedual.ServerDate.TimeOfDay;
            var expected = now > new TimeSpan(7, 30, 0) && now <= new TimeSpan(19, 30, 0) ? "白班" : "夜班";
            Assert.Equal(expected, schedual.CurrentClasses.ClassesName);
            Assert.Equal((schedual.ServerDate - new TimeSpan(7, 30, 0)).Date, schedual.FactoryDate);

            var today = new DateRange(schedual) { TimeInterval = DateRangeInterval.ThisDay };
            Assert.Equal(schedual.FactoryDate, today.StartDate);
            Assert.Equal(schedual.FactoryDate.AddDays(1).AddSeconds(-1), today.EndDate);

            var lastHour = new DateRange(schedual) { TimeInterval = DateRangeInterval.LastHour };
            Assert.Equal(TimeSpan.FromHours(1), lastHour.EndDate - lastHour.StartDate);

            var all = new DateRange(schedual) { TimeInterval = DateRangeInterval.All };
            Assert.Null(all.StartDate);
            Assert.Null(all.EndDate);
        }

        [Fact]
        public void DeepCopyClonesNestedObjectsAndMatchesNamesLoosely()
        {
            var src = new CopySource { Name = "a", Child = new CopyChild { Value = 5 }, Items = new List<CopyChild> { new CopyChild { Value = 7 } } };
            var same = src.Clone<CopySource, CopySource>();
            Assert.NotSame(src.Child, same.Child);
            Assert.Equal(5, same.Child.Value);
            Assert.NotSame(src.Items, same.Items);
            Assert.NotSame(src.Items[0], same.Items[0]);
            Assert.Equal(7, same.Items[0].Value);

            var other = src.Clone<CopySource, CopyTarget>();
            Assert.Equal("a", other.NAME);
            Assert.Equal(5, other.Child.Value);
            Assert.Null(other.OnlyInTarget);
        }

        [Fact]
        public void HashesAreUppercaseHexWithoutSpaces()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc".ToMD5());
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", "abc".ToSHA1());
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", "abc".ToSHA256());
        }

        [Fact]
        public void ChineseCharRulesAcceptWhatTheyName()
        {
            Assert.True(new StringTypeAttribute(StringType.IsContainChineseChar).IsValid("温度1"));
            Assert.False(new StringTypeAttribute(StringType.IsContainChineseChar).IsValid("T1"));
            Assert.True(new StringTypeAttribute(StringType.IsNoChineseChar).IsValid("T1"));
            Assert.False(new StringTypeAttribute(StringType.IsNoChineseChar).IsValid("温度1"));
        }

        [Fact]
        public void RegisterGridEnumListsHaveEveryValueOnce()
        {
            // The annotation and device grids fill their columns with these lists.
            foreach (var type in new[] { typeof(RegViewType), typeof(RegKind), typeof(StringSeq), typeof(StringEncoding) })
                Assert.Equal(Enum.GetNames(type).Length, type.ToDictionary().Count);
        }
    }
}
