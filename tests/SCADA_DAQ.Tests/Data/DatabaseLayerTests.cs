using SCADA.CommonLib;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA.CommonLib.Data.DIL.MySql;
using SCADA.CommonLib.Data.DIL.NpgSql;
using SCADA.CommonLib.Data.DIL.Sqlite;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SCADA_DAQ.Tests.Data
{
    [Table("T_DataJob")]
    public class DataJobRow
    {
        [Column("ID")]
        public long ID { get; set; }

        [Column("Name_Str")]
        public string Name_Str { get; set; }

        [Column("Value_Dbl")]
        public double Value_Dbl { get; set; }

        [Column("CreateTime_Dt")]
        public DateTime CreateTime_Dt { get; set; }
    }

    [Table("T_DataJob")]
    public class DataJobKeyRow
    {
        public long ID { get; set; }

        [Column("Name_Str")]
        public string Name_Str { get; set; }
    }

    /// <summary>
    /// The database layer's job on the three engines that run here. Server settings come from
    /// SCADA_PG_* / SCADA_MY_* (loopback defaults, as .ci/run creates them); an unreachable server fails.
    /// </summary>
    public class DatabaseLayerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "scada_db_" + Guid.NewGuid().ToString("N"));

        public DatabaseLayerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        internal static string Env(string name, string value)
        {
            return Environment.GetEnvironmentVariable(name) ?? value;
        }

        internal static BaseDB PostgreSql()
        {
            return new NpgSQLDB(Env("SCADA_PG_HOST", "127.0.0.1:5432"), Env("SCADA_PG_DB", "scada_test"), Env("SCADA_PG_USER", "scada"), Env("SCADA_PG_PASSWORD", "scada"));
        }

        internal static BaseDB MariaDb()
        {
            return new MySQLDB(Env("SCADA_MY_HOST", "127.0.0.1:3306"), Env("SCADA_MY_DB", "scada_test"), Env("SCADA_MY_USER", "scada"), Env("SCADA_MY_PASSWORD", "scada"));
        }

        [Fact]
        public void Sqlite_DatabaseJob()
        {
            var db = new SQLiteDB(folder, "job.db");
            RunJob(db, "create table T_DataJob (ID integer primary key autoincrement, Name_Str text, Value_Dbl real, CreateTime_Dt datetime)", "T_DataJob");

            // a key without [Column] still matches: row 1 is updated and row 30 inserted; delete by ids gives the count
            Assert.True(db.BatchUpdateOrInsert(new List<DataJobKeyRow> { new DataJobKeyRow { ID = 1, Name_Str = "k1" }, new DataJobKeyRow { ID = 30, Name_Str = "k30" } }, t => t.ID), "upsert, key without column");
            Assert.Equal(new[] { "k1", "k30" }, db.GetData<DataJobRow>(t => t.ID == 1 || t.ID == 30).OrderBy(t => t.ID).Select(t => t.Name_Str).ToArray());
            Assert.Equal(2, db.BatchDelete(new object[] { 1L, 30L }, "T_DataJob"));

            // update by filter: two set items and one filter item bind apart; keyed, filtered and batch updates report a failed statement
            var table = db.CreateTable("ID", "T_DataJob");
            Assert.True(table.Update(new List<UpdateItem> { new UpdateItem("ID", 3L) }, new UpdateItem("Name_Str", "f3"), new UpdateItem("Value_Dbl", 33d)));
            Assert.Equal(33d, db.GetData<DataJobRow>(t => t.ID == 3 && t.Name_Str == "f3").Single().Value_Dbl);
            Assert.False(table.Update("ID", 3L, new UpdateItem("NoSuchColumn", 1)));
            Assert.False(table.Update(new List<UpdateItem> { new UpdateItem("ID", 3L) }, new UpdateItem("NoSuchColumn", 1)));
            Assert.False(table.Update(new List<UpdateItem[]> { new[] { new UpdateItem("ID", 3L) } }, new List<UpdateItem[]> { new[] { new UpdateItem("NoSuchColumn", 1) } }));

            // a locking batch whose connection cannot open throws, and its progress timer reports no more
            var lost = new SQLiteHelper("Data Source=" + Path.Combine(folder, "missing", "a.db"));
            Assert.ThrowsAny<Exception>(() => lost.ExecuteNonQuery(new List<DbCommand>()));
            Assert.ThrowsAny<Exception>(() => lost.ExecuteNonQuery(new List<string> { "select 1" }, new List<DbParameter[]> { new DbParameter[0] }));
            Assert.ThrowsAny<Exception>(() => lost.ExecuteNonQuery(new List<string> { "select 1" }));
            int reports = 0;
            lost.ProcessReport += p => Interlocked.Increment(ref reports);
            Thread.Sleep(500);
            Assert.Equal(0, reports);
        }

        [Fact]
        public void PostgreSql_DatabaseJob()
        {
            var db = PostgreSql();
            // PostgreSQL folds the unquoted names to lower case; the layer leaves names unquoted.
            RunJob(db, "drop table if exists T_DataJob; create table T_DataJob (ID bigserial primary key, Name_Str varchar(50), Value_Dbl double precision, CreateTime_Dt timestamp)", "t_datajob");

            // dictionary upsert updating only Name_Str: ID 3 keeps its value, ID 40 is inserted with its key
            var values = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { ["ID"] = 3L, ["Name_Str"] = "d3", ["Value_Dbl"] = 30d },
                new Dictionary<string, object> { ["ID"] = 40L, ["Name_Str"] = "d40", ["Value_Dbl"] = 40d },
            };
            Assert.True(db.BatchUpdateOrInsert("T_DataJob", values, new[] { "ID" }, new[] { "Name_Str" }));
            var upserted = db.GetData<DataJobRow>(t => t.ID == 3 || t.ID == 40).OrderBy(t => t.ID).Select(t => (t.Name_Str, t.Value_Dbl));
            Assert.Equal(new[] { ("d3", 3d), ("d40", 40d) }, upserted.ToArray());
            // a batch without relations inserts its rows
            Assert.True(db.BatchUpdateOrInsert(new List<DataJobRow> { new DataJobRow { ID = 50, Name_Str = "n50", Value_Dbl = 50, CreateTime_Dt = DateTime.Now } }, null));
            Assert.Equal("n50", db.GetData<DataJobRow>(t => t.ID == 50).Single().Name_Str);
            // a failed upsert says so
            Assert.False(db.BatchUpdateOrInsert("T_DataJob", new List<Dictionary<string, object>> { new Dictionary<string, object> { ["ID"] = 3L, ["NoSuchColumn"] = 1 } }, new[] { "ID" }));
        }

        [Fact]
        public void MariaDb_DatabaseJob()
        {
            var db = MariaDb();
            Assert.True(db.ExecuteNonQuery("drop table if exists T_DataJob"));
            RunJob(db, "create table T_DataJob (ID bigint auto_increment primary key, Name_Str varchar(50), Value_Dbl double, CreateTime_Dt datetime)", "T_DataJob");

            // comments: the column keeps its type, NOT NULL and auto_increment; quotes travel as values
            Assert.True(db.UpdateTableComment("T_DataJob", "作业's表"));
            Assert.Equal("作业's表", db.ExecuteScalar("select table_comment from information_schema.tables where table_schema=database() and table_name='T_DataJob'"));
            Assert.True(db.UpdateColumnComment("T_DataJob", "ID", "编号"));
            var id = db.GetTableColumns("T_DataJob").Single(t => t.ColumnName == "ID");
            Assert.Equal(("编号", "bigint", false), (id.ColumnDescription, id.DataType, id.IsNullable));
            Assert.Equal("auto_increment", db.ExecuteScalar("select extra from information_schema.columns where table_schema=database() and table_name='T_DataJob' and column_name='ID'"));
            Assert.False(db.UpdateColumnComment("T_DataJob", "NoSuchColumn", "x"));
        }

        private static void RunJob(BaseDB db, string ddl, string listedName)
        {
            Assert.True(db.ExecuteNonQuery(ddl), "create table");
            var table = db.CreateTable("ID", "T_DataJob");
            var start = new DateTime(2024, 1, 1, 8, 0, 0);
            var rows = Enumerable.Range(1, 5).Select(i => new DataJobRow { Name_Str = "n" + i, Value_Dbl = i, CreateTime_Dt = start.AddHours(i) }).ToList();

            Assert.True(table.Insert<DataJobRow>(rows), "insert list");
            Assert.True(db.Insert(out object id, new DataJobRow { Name_Str = "other", Value_Dbl = 10, CreateTime_Dt = start.AddDays(1) }), "insert with id");
            Assert.Equal(6L, Convert.ToInt64(id));

            // filtered, paged and top-one reads
            var filtered = db.GetData<DataJobRow>(t => t.Value_Dbl > 2 && t.Name_Str.StartsWith("n"));
            Assert.Equal(new[] { "n3", "n4", "n5" }, filtered.Select(t => t.Name_Str).OrderBy(t => t).ToArray());
            var page = db.GetTopN<DataJobRow>(2, 2, t => t.ID > 0, "ID");
            Assert.Equal(new long[] { 3, 4 }, page.Select(t => t.ID).ToArray());
            var top = table.GetTopOne(null, "Name_Str", "ID desc");
            Assert.True(top.IsSucceed);
            Assert.Equal("other", top.ReturnValue);

            // aggregates
            Assert.Equal(6, db.Count<DataJobRow>());
            Assert.Equal(25d, db.Sum<DataJobRow>("Value_Dbl"));
            Assert.Equal(3d, db.Avg<DataJobRow>("Value_Dbl", t => t.ID <= 5));

            // update one entity by key
            var first = db.GetData<DataJobRow>(t => t.ID == 1).Single();
            first.Value_Dbl = 100;
            Assert.True(db.Update(first));
            Assert.Equal(100d, db.GetData<DataJobRow>(t => t.ID == 1).Single().Value_Dbl);

            // time-range read
            var byTime = table.GetDataByTime<DataJobRow>(start.AddHours(2), start.AddHours(4));
            Assert.True(byTime.IsSucceed);
            Assert.Equal(new long[] { 2, 3, 4 }, byTime.ReturnValue.Select(t => t.ID).ToArray());

            // schema lists
            Assert.Contains(db.GetTables(), t => t.Name == listedName);
            var columns = db.GetTableColumns(listedName).Select(t => t.ColumnName.ToLower()).ToList();
            Assert.Equal(new[] { "createtime_dt", "id", "name_str", "value_dbl" }, columns.OrderBy(t => t).ToArray());

            // batch upsert: ID 2 exists and is updated, ID 20 is not there and is inserted
            var batch = new List<DataJobRow>
            {
                new DataJobRow { ID = 2, Name_Str = "n2b", Value_Dbl = 2, CreateTime_Dt = start },
                new DataJobRow { ID = 20, Name_Str = "n20", Value_Dbl = 20, CreateTime_Dt = start },
            };
            Assert.True(db.BatchUpdateOrInsert(batch, t => t.ID), "batch upsert");
            Assert.Equal("n2b", db.GetData<DataJobRow>(t => t.ID == 2).Single().Name_Str);
            Assert.Equal("n20", db.GetData<DataJobRow>(t => t.ID == 20).Single().Name_Str);
            Assert.Equal(7, db.Count<DataJobRow>());

            // batch delete by key, delete by expression
            Assert.Equal(2, db.BatchDelete(batch, t => t.ID));
            db.Delete<DataJobRow>(t => t.Name_Str == "other");
            Assert.Equal(new long[] { 1, 3, 4, 5 }, db.GetData<DataJobRow>().Select(t => t.ID).OrderBy(t => t).ToArray());
        }
    }
}
