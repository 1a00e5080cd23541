using SCADA.CommonLib;
using SCADA.CommonLib.CommonModel;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.Sqlite;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.Data
{
    public enum DataJobKind { None, One, Two, Three }

    public class DataJobQuery : CommonQuery
    {
        public DataJobQuery(BaseTable table) : base(table)
        {
        }

        [Query("Name_Str", QueryOperator.Like)]
        public string Name { get; set; }

        [Query("ID")]
        public List<long> Ids { get; set; }

        [Query("Value_Dbl")]
        public List<DataJobKind> Kinds { get; set; }
    }

    public class CsvRow
    {
        [CsvLabel("名称")]
        public string Name { get; set; }

        [CsvLabel]
        public int Count { get; set; }

        [CsvLabel("时间")]
        public DateTime Time { get; set; }
    }

    public class QueryAndMappingTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "scada_q_" + Guid.NewGuid().ToString("N"));
        private readonly SQLiteDB db;
        private readonly BaseTable table;

        public QueryAndMappingTests()
        {
            Directory.CreateDirectory(folder);
            db = new SQLiteDB(folder, "q.db");
            Assert.True(db.ExecuteNonQuery("create table T_DataJob (ID integer primary key autoincrement, Name_Str text, Value_Dbl real, CreateTime_Dt datetime)"));
            table = db.CreateTable("ID", "T_DataJob");
            var start = new DateTime(2024, 3, 1);
            Assert.True(table.Insert<DataJobRow>(Enumerable.Range(1, 9).Select(i => new DataJobRow { Name_Str = (i % 2 == 0 ? "even" : "odd") + i, Value_Dbl = i, CreateTime_Dt = start.AddDays(i) }).ToList()));
        }

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        [Fact]
        public void QueryObject_GivesPagedResult()
        {
            var query = new DataJobQuery(table)
            {
                Name = "odd",
                CreateTime = new DateRange { TimeInterval = DateRangeInterval.UserDefine, StartDate = new DateTime(2024, 3, 2), EndDate = new DateTime(2024, 3, 9, 12, 0, 0) },
                OrderBy = "order by ID",
                PageSize = 2,
                CurrentPage = 2,
            };
            var result = BaseQuery.GetQueryResult<DataJobRow>(query).Result;
            // odd rows 1,3,5,7 fall in the range (row i is dated March 1 + i days); page 2 of size 2 is 5,7
            Assert.Equal(4, result.Total);
            Assert.Equal(new long[] { 5, 7 }, result.Datas.Select(t => t.ID).ToArray());

            var byIds = new DataJobQuery(table) { Ids = new List<long> { 2, 4 }, CreateTime = new DateRange { TimeInterval = DateRangeInterval.All } };
            Assert.Equal(new[] { "even2", "even4" }, byIds.Query<DataJobRow>().Result.Select(t => t.Name_Str).OrderBy(t => t).ToArray());

            // a list of enums is matched by value with IN
            var byKinds = new DataJobQuery(table) { Kinds = new List<DataJobKind> { DataJobKind.Two, DataJobKind.Three }, CreateTime = new DateRange { TimeInterval = DateRangeInterval.All } };
            Assert.Equal(new[] { "even2", "odd3" }, byKinds.Query<DataJobRow>().Result.Select(t => t.Name_Str).OrderBy(t => t).ToArray());
        }

        [Fact]
        public void Csv_PlainAndCompressed_RoundTrip()
        {
            var rows = new List<CsvRow> { new CsvRow { Name = "a b", Count = 3, Time = new DateTime(2024, 5, 6, 7, 8, 9) }, new CsvRow { Name = "中文", Count = -1, Time = new DateTime(2023, 1, 1) }, new CsvRow { Name = "a,\"b\"", Count = 2, Time = new DateTime(2024, 2, 3) } };
            var plain = Path.Combine(folder, "sub", "rows.csv");
            Assert.True(CSVHelper.SaveDataToCSVFile(rows, plain));
            var back = CSVHelper.CsvToObject<CsvRow>(plain);
            Assert.Equal(rows.Select(t => (t.Name, t.Count, t.Time)), back.Select(t => (t.Name, t.Count, t.Time)));

            var zipped = Path.Combine(folder, "rows.csv.gz");
            Assert.True(CSVHelper.SaveDataToCompressCSVFile(rows, zipped));
            var zippedBack = CSVHelper.LoadCompressCSVDataFromFile<CsvRow>(zipped);
            Assert.Equal(rows.Select(t => (t.Name, t.Count, t.Time)), zippedBack.Select(t => (t.Name, t.Count, t.Time)));

            // the writer quotes fields with commas or quotes, and the reader takes them back
            var quoted = CSVHelper.CsvStringToObject<CsvRow>(new[] { "名称,Count,时间", "\"a,\"\"b\"\"\",3,2024-05-06 07:08:09" }).Single();
            Assert.Equal(("a,\"b\"", 3), (quoted.Name, quoted.Count));
        }

        [Fact]
        public void DataTable_ObjectMapping_RoundTrip()
        {
            var rows = new List<DataJobRow> { new DataJobRow { ID = 1, Name_Str = "x", Value_Dbl = 1.5, CreateTime_Dt = new DateTime(2024, 1, 2) } };
            DataTable dt = rows.ListToTable();
            Assert.Equal(new[] { "ID", "Name_Str", "Value_Dbl", "CreateTime_Dt" }, dt.GetAllColumnName().ToArray());
            // column names differing in case and underscores still map
            dt.Columns["Name_Str"].ColumnName = "namestr";
            var back = dt.DtToList<DataJobRow>();
            Assert.Equal("x", back.Single().Name_Str);
            Assert.Equal(1.5, back.Single().Value_Dbl);
        }

        [Fact]
        public void Where_NullsListsAndNegation()
        {
            Assert.True(table.Insert(new UpdateItem("Name_Str", null), new UpdateItem("Value_Dbl", 0)));
            var ids = new List<long> { 1, 2, 3 };
            Assert.Single(db.GetData<DataJobRow>("T_DataJob", t => t.Name_Str == null));
            Assert.Equal(9, db.GetData<DataJobRow>("T_DataJob", t => t.Name_Str != null).Count);
            Assert.Equal(new long[] { 1, 2, 3 }, db.GetData<DataJobRow>("T_DataJob", t => ids.Contains(t.ID)).Select(t => t.ID).ToArray());
            Assert.Equal(new long[] { 4, 6 }, db.GetData<DataJobRow>("T_DataJob", t => !(t.ID > 6 || t.Name_Str.EndsWith("5") || t.Name_Str.Contains("odd")) && t.Name_Str != null && t.ID > 3).Select(t => t.ID).ToArray());
            Assert.Empty(db.GetData<DataJobRow>("T_DataJob", t => new List<long>().Contains(t.ID)));
        }

        [Fact]
        public void Errors_AreReportedAsFailures()
        {
            Assert.False(table.GetValue("1=1", "NoSuchColumn").IsSucceed);
            Assert.False(table.GetTopOne("1=1", "NoSuchColumn", null).IsSucceed);
            // an empty order gives a plain query
            Assert.Equal("odd1", table.GetTopOne("ID=1", "Name_Str", null).ReturnValue);
        }

        [Fact]
        public void BatchUpdate_RaisesCompleted()
        {
            DataBaseUpProcess completed = null;
            db.SO.ProcessCompleted += p => completed = p;
            var rows = db.GetData<DataJobRow>();
            rows.ForEach(t => t.Value_Dbl = 50);
            Assert.True(table.Update<DataJobRow>(rows, t => t.ID, t => t.Value_Dbl));
            Assert.NotNull(completed);
            Assert.Equal(9, completed.PassNum);
            Assert.Equal(450d, db.Sum<DataJobRow>("Value_Dbl"));
        }
    }
}
