using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SCADA_DAQ.Tests.Machine
{
    /// <summary>
    /// A loopback HTTP receiver on a free port: keeps every request (path, JSON body) and answers with the JSON the
    /// test gives for the path.
    /// </summary>
    public class HttpReceiver : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<string, string> answer;
        private readonly List<KeyValuePair<string, JObject>> received = new List<KeyValuePair<string, JObject>>();

        public HttpReceiver(Func<string, string> answer)
        {
            this.answer = answer;
            Url = $"http://127.0.0.1:{MachineProgram.FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var path = context.Request.Url.AbsolutePath;
                lock (received) received.Add(new KeyValuePair<string, JObject>(path, JObject.Parse(body)));
                var bytes = Encoding.UTF8.GetBytes(answer(path));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The bodies received on a path so far.</summary>
        public List<JObject> Bodies(string path)
        {
            lock (received) return received.Where(t => t.Key == path).Select(t => t.Value).ToList();
        }

        /// <summary>Waits until a path has received at least count bodies, and returns them.</summary>
        public List<JObject> WaitFor(string path, int count, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (Bodies(path).Count < count && DateTime.Now < end) Thread.Sleep(100);
            return Bodies(path);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>Plain SQL on a SQLite file the program reads or writes.</summary>
    public static class SqliteFile
    {
        public static void Exec(string file, string sql)
        {
            using (var connection = new SQLiteConnection($"Data Source={file}"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }

        public static DataTable Query(string file, string sql)
        {
            using (var connection = new SQLiteConnection($"Data Source={file}"))
            {
                connection.Open();
                var table = new DataTable();
                using (var adapter = new SQLiteDataAdapter(sql, connection)) adapter.Fill(table);
                return table;
            }
        }

        /// <summary>Waits until the query returns at least count rows, and returns them.</summary>
        public static DataTable WaitFor(string file, string sql, int count, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            var table = Query(file, sql);
            while (table.Rows.Count < count && DateTime.Now < end)
            {
                Thread.Sleep(200);
                table = Query(file, sql);
            }
            return table;
        }
    }
}
