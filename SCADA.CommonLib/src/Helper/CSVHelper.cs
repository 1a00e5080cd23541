/*
 * Converts between CSV text and objects. Reading goes line by line from a file, a sequence of
 * strings or a gzip-compressed file: lines before the start index are skipped, and the line at the
 * start index creates a DataTable of string columns. Each later line is split by AnalysisCsvLine
 * and appended as a row, and the table is turned into a list through DtToList with the
 * property-to-title map from GetCsvMapper. Writing builds title/property-path pairs from
 * CsvLabelAttribute or from a caller's list, then writes one header line and one escaped line per
 * object to a stream, which the file and compressed-file methods wrap. All members are static and
 * keep no state between calls.
 */
namespace SCADA.CommonLib.Helper
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;

    public class CSVHelper
    {
        /// <summary>
        /// Reads the file into a DataTable with CsvFileToDataTable and passes it to DtToList with
        /// the map from labelled property names to column titles; only properties marked with
        /// CsvLabelAttribute appear in that map.
        /// </summary>
        [Description("CSV 文件转换成对象")]
        public static List<T> CsvToObject<T>(string filePath, int startIndex = 0, bool includeHeader = true, char splitChar = ',', Encoding encoding = null) where T : class, new()
        {
            return CSVHelper.CsvFileToDataTable(filePath, startIndex, includeHeader, splitChar, encoding).DtToList<T>(true, GetCsvMapper(typeof(T)));
        }

        /// <summary>
        /// Same as CsvToObject but over lines already in memory; with four arguments this call
        /// binds to the private overload that takes a split character, not the public comma-only
        /// one.
        /// </summary>
        public static List<T> CsvStringToObject<T>(IEnumerable<string> sourceContent, int startIndex = 0, bool includeHeader = true, char splitChar = ',') where T : class, new()
        {
            return CSVHelper.CsvStringToDataTable(sourceContent, startIndex, includeHeader, splitChar).DtToList<T>(true, GetCsvMapper(typeof(T)));
        }

        /// <summary>
        /// Walks the lines with a running index: lines before startIndex are ignored, the line at
        /// startIndex builds the table, and every later line becomes a row. Returns null when the
        /// sequence is null or has no line at startIndex; for example, with startIndex 2 and only
        /// two lines, no table is ever built.
        /// </summary>
        private static DataTable CsvStringToDataTable(IEnumerable<string> sourceContent, int startIndex, bool includeHeader, char splitChar)
        {
            if (sourceContent == null)
            {
                return null;
            }
            int line = 0;
            DataTable tbl = null;
            foreach (string str in sourceContent)
            {
                // Rows are added only for lines after startIndex, so the table has already been
                // created by the time the first AddRowToTable call runs.
                if (line > startIndex)
                    AddRowToTable(splitChar, tbl, str);
                else if (line == startIndex)
                    tbl = InitDataTable(includeHeader, splitChar, str);
                line++;
            }
            return tbl;
        }

        /// <summary>
        /// Reads a file line by line with the same startIndex rules as the string version. When no
        /// encoding is passed, one is taken from FileHelper.GetEncoding for the path. Throws when
        /// the path is null or empty, or when the file does not exist.
        /// </summary>
        public static DataTable CsvFileToDataTable(string filePath, int startIndex = 0, bool includeHeader = true, char splitChar = ',', Encoding encoding = null)
        {
			if (encoding == null)
			{
				encoding = FileHelper.GetEncoding(filePath);
			}
			if (string.IsNullOrEmpty(filePath))
			{
				throw new Exception("文件地址不能为空");
			}
			if (!System.IO.File.Exists(filePath))
			{
				throw new Exception(filePath + "文件不存在");
			}
			int line = 0;
			DataTable tbl = null;
			// FileShare.ReadWrite lets the file be read while another process still has it open
			// for writing.
			using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
			using (System.IO.StreamReader sr = new System.IO.StreamReader(fs, encoding))
			{
				string str;
				while ((str = sr.ReadLine()) != null)
				{
					if (line > startIndex)
						AddRowToTable(splitChar, tbl, str);
					else if (line == startIndex)
						tbl = InitDataTable(includeHeader, splitChar, str);
					line++;
				}
			}
			return tbl;
		}

        /// <summary>Csvs the string to data table.</summary>
        /// <param name="sourceContent">Content of the source.</param>
        /// <param name="startIndex">Index of the start.</param>
        /// <param name="includeHeader">if set to <c>true</c> [include header].</param>
        /// <returns>DataTable.</returns>
        public static DataTable CsvStringToDataTable(IEnumerable<string> sourceContent, int startIndex, bool includeHeader = true)
        {
            if (sourceContent == null)
            {
                return null;
            }

            char splitChar = ',';

            IEnumerator<string> etor = sourceContent.GetEnumerator();

            int line = 0;
            DataTable tbl = null;
            while (etor.MoveNext())
            {
                string str = etor.Current;
                if (line > startIndex)
                    AddRowToTable(splitChar, tbl, str);
                else if (line == startIndex)
                    tbl = InitDataTable(includeHeader, splitChar, str);
                line++;
            }

            return tbl;
        }

        /// <summary>
        /// Takes at most as many fields as the table has columns, because DataRowCollection.Add
        /// throws when given more values than there are columns; a line with fewer fields leaves
        /// the remaining columns at their default value.
        /// </summary>
        private static void AddRowToTable(char splitChar, DataTable dt, string line)
        {
            var strs = AnalysisCsvLine(line, splitChar);
            dt.Rows.Add(strs.Take(dt.Columns.Count).ToArray());
        }

        /// <summary>
        /// Splits the first used line into fields and makes one string column per field. With
        /// includeHeader the field text names the column; otherwise columns are named Column0,
        /// Column1 and so on, and the same line is also added as the first data row. A name that
        /// already exists is not added again, and Trace.Fail reports it.
        /// </summary>
        private static DataTable InitDataTable(bool includeHeader, char splitChar, string line)
        {
            var strs = AnalysisCsvLine(line, splitChar);
            int iNum = 0;
            var dt = new DataTable();
            foreach (string str in strs)
            {
                string tmp = "";
                if (includeHeader)
                    tmp = str;
                else
                    tmp = string.Format("Column{0}", iNum);
                if (!dt.Columns.Contains(tmp))
                    dt.Columns.Add(tmp, typeof(string));
                else
                    System.Diagnostics.Trace.Fail(tmp + " 已存在于表格中");
                iNum++;
            }
            if (!includeHeader)
                dt.Rows.Add(strs.Take(dt.Columns.Count).ToArray());
            return dt;
        }

        /// <summary>
        /// Splits on the separator, then joins pieces back together while the accumulated text
        /// holds an odd number of double quotes, so a separator inside a quoted field is restored.
        /// Example with a comma: a,"b,c",d splits into a, "b, c" and d. The piece "b has one quote,
        /// so the comma is put back. Adding c" makes two quotes, the outer quotes are stripped, and
        /// the fields a, b,c and d are returned.
        /// </summary>
        private static string[] AnalysisCsvLine(string str, char splitChar = ',')
        {
            var tmpsr = str.Split(splitChar);
            var newsr = string.Empty;
            var ret = new List<string>();
            for (int i = 0; i < tmpsr.Length; i++)
            {
                newsr += tmpsr[i];
                //如果为奇数个双引号，则认为跟下一字符串是同一个整体
                if (IsOddDoubleQuota(newsr))
                {
                    // No separator is appended after the last piece, since none followed it in the
                    // line.
                    if (i != tmpsr.Length - 1)
                        newsr += splitChar;
                }
                else
                {
                    // Doubled quotes inside a field count two each and never change the parity;
                    // for "say ""hi""" the regexes below leave say "hi". A field not wrapped in
                    // quotes is added as it is, including any quote characters inside it.
                    if (newsr.StartsWith("\"") && newsr.EndsWith("\""))
                    {
                        newsr = newsr.Substring(1, newsr.Length - 2);//去掉首尾的双引号
                        newsr = Regex.Replace(newsr, "(?<!\")\"{1}(?!\")", "");//替换掉非成对双引号中的双引号
                        newsr = Regex.Replace(newsr, "\"{2}", "\"");//替换成对双引号为单个双引号
                    }
                    ret.Add(newsr);
                    newsr = string.Empty;
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Turns a value into CSV text. A null value becomes an empty string through
        /// Convert.ToString. Text containing a comma or a double quote is wrapped in quotes with
        /// each inner quote doubled, so a"b is written as "a""b". Only the comma is checked,
        /// matching the separator the writer uses.
        /// </summary>
        private static string EscapeCsvField(object value)
        {
            string s = Convert.ToString(value);
            if (s.IndexOf(',') >= 0 || s.IndexOf('"') >= 0)
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        private static bool IsOddDoubleQuota(string str)
        {
            if ((GetDoubleQuotaCount(str) % 2) == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Splitting on the quote character yields one more piece than there are quotes, so a"b"c
        /// gives three pieces and a count of 2.
        /// </summary>
        private static int GetDoubleQuotaCount(string str)
        {
            int count = str.Split('\"').Length - 1;
            count = count < 0 ? 0 : count;
            return count;
        }

        /// <summary>
        /// Builds a map from property name to column title for the type's public properties that
        /// carry CsvLabelAttribute. The title is the attribute's Title, or the property name when
        /// Title is empty. Properties without the attribute get no entry, so they are absent from
        /// the map handed to DtToList.
        /// </summary>
        public static Dictionary<string, string> GetCsvMapper(Type type)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            var prosps = type.GetProperties();
            foreach(var t in prosps)
            {
                string title;
                // The lookup includes inherited attributes, and only the first CsvLabelAttribute
                // found is used.
                var v = t.GetCustomAttributes(typeof(CsvLabelAttribute), true).FirstOrDefault() as CsvLabelAttribute;
                if (v != null)
                {
                    if (!string.IsNullOrEmpty(v.Title))
                    {
                        title = v.Title;
                    }
                    else
                    {
                        title = t.Name;
                    }
                    dic.Add(t.Name, title);
                }

            }

            return dic;
        }

        /// <summary>
        /// Saves the data to csv file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src">The source.</param>
        /// <param name="filepath">The filepath.</param>
        /// <param name="outputProperty">The output property.</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        /// <returns></returns>
        public static bool SaveDataToCSVFile<T>(IEnumerable<T> src, string filepath, List<string> outputProperty, bool append = false)
        {
            // 读取对象的属性，找到对应标签，没有找到的采用默认名称

            Type tp = typeof(T);
            // Each entry of outputProperty is a property path resolved on T with
            // GetPropertyInfoByPath; the Select is lazy and is evaluated when the loop below walks
            // it.
            var ps = outputProperty.Select(t=>new KeyValuePair<string, PropertyInfo>(t, tp.GetPropertyInfoByPath(t)));

            // Unlike the attribute-driven overload, every requested path is written: a labelled
            // property uses its non-empty Title and any other uses its own name. Each pair is
            // title first and path second, the order the stream writer expects.
            List<KeyValuePair<string, string>> pm = new List<KeyValuePair<string, string>>();
            foreach (var t in ps)
            {
                string title;
                var v = t.Value.GetCustomAttributes(typeof(CsvLabelAttribute), true).FirstOrDefault() as CsvLabelAttribute;
                if (v != null)
                {
                    if (!string.IsNullOrEmpty(v.Title))
                    {
                        title = v.Title;
                    }
                    else
                    {
                        title = t.Value.Name;
                    }
                }
                else
                {
                    title = t.Value.Name;
                }
                pm.Add(new KeyValuePair<string, string>(title, t.Key));
            }

            return SaveDataToCSVFile(src, filepath, pm, append);
        }

        /// <summary>
        /// Saves the data to CSV file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="filepath"></param>
        /// <param name="append"></param>
        /// <returns></returns>
        public static bool SaveDataToCSVFile<T>(IEnumerable<T> src, string filepath, bool append = false)
        {
            // 读取对象的属性，找到对应标签，没有找到的采用默认名称
            var props = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // Collects title/name pairs only for public instance properties marked with
            // CsvLabelAttribute, in the order reflection returns them.
            List<KeyValuePair<string, string>> pm = new List<KeyValuePair<string, string>>();
            foreach (var t in props)
            {
                CsvLabelAttribute v = t.GetCustomAttributes(typeof(CsvLabelAttribute), true).FirstOrDefault() as CsvLabelAttribute;
                if (v!=null)
                {
                    string title;
                    if (!string.IsNullOrEmpty(v.Title))
                    {
                        title = v.Title;
                    }
                    else
                    {
                        title = t.Name;
                    }
                    pm.Add(new KeyValuePair<string, string>(title, t.Name));
                }
            }
            // With no labelled property there is nothing to write, so a warning is traced and
            // false is returned before any file is touched.
            if (pm.Count <= 0)
            {
                System.Diagnostics.Trace.TraceWarning("对象上没有找到 " + typeof(CsvLabelAttribute).Name + " 标签");
                return false;
            }

            return SaveDataToCSVFile(src, filepath, pm, append);
        }

        /// <summary>
        /// Saves the data to compress CSV file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static bool SaveDataToCompressCSVFile<T>(IEnumerable<T> src, string filepath)
        {
            // 读取对象的属性，找到对应标签，没有找到的采用默认名称
            var props = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // Builds the same labelled title/name pairs as the plain file overload, then hands
            // them to the compressed writer instead.
            List<KeyValuePair<string, string>> pm = new List<KeyValuePair<string, string>>();
            foreach (var t in props)
            {
                CsvLabelAttribute v = t.GetCustomAttributes(typeof(CsvLabelAttribute), true).FirstOrDefault() as CsvLabelAttribute;
                if (v != null)
                {
                    string title;
                    if (!string.IsNullOrEmpty(v.Title))
                    {
                        title = v.Title;
                    }
                    else
                    {
                        title = t.Name;
                    }
                    pm.Add(new KeyValuePair<string, string>(title, t.Name));
                }
            }
            if (pm.Count <= 0)
            {
                System.Diagnostics.Trace.TraceWarning("对象上没有找到 " + typeof(CsvLabelAttribute).Name + " 标签");
                return false;
            }

            return SaveDataToCompressCSVFile(src, filepath, pm);
        }

        /// <summary>
        /// Saves the data to CSV file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src">The source.</param>
        /// <param name="filepath">The filepath.</param>
        /// <param name="propertyMapping">The property mapping.</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        /// <returns></returns>
        public static bool SaveDataToCSVFile<T>(IEnumerable<T> src, string filepath, IEnumerable<KeyValuePair<string, string>> propertyMapping, bool append = false)
        {
            // Any exception from creating the directory, opening the file or writing is traced and
            // turned into a false result.
            try
            {
                // The existence check must come before the FileStream is opened, because both
                // FileMode.Create and FileMode.Append create a missing file.
                bool fileExist = System.IO.File.Exists(filepath);
                FileHelper.EnsureDirectoryExist(filepath);
                
                // Create truncates an existing file; Append keeps its contents and writes at the
                // end.
                using (System.IO.FileStream fs = new System.IO.FileStream(filepath, append ? System.IO.FileMode.Append : System.IO.FileMode.Create))
                {
                    // The header is left out only when appending to a file that already existed; a
                    // new file or a non-append write always gets one.
                    if (fileExist && append)
                    {
                        // 是添加模式且原文件存在，那么无需添加Header
                        SaveDataToCSVFile(src, fs, propertyMapping, false);
                    }
                    else
                    {
                        SaveDataToCSVFile(src, fs, propertyMapping);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Saves the data to CSV file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src">The source.</param>
        /// <param name="stream">The stream.</param>
        /// <param name="propertyMapping">The property mapping.</param>
        /// <param name="includeheader"></param>
        /// <returns></returns>
        public static bool SaveDataToCSVFile<T>(IEnumerable<T> src, Stream stream, IEnumerable<KeyValuePair<string, string>> propertyMapping,bool includeheader = true)
        {

            // Disposing the StreamWriter also closes the given stream, so the caller cannot keep
            // writing to it after this returns. The writer uses its default UTF-8 encoding.
            using (StreamWriter sw = new StreamWriter(stream))
            {
                // The null check sits inside the using block, so the stream is closed even when
                // false is returned.
                if (src == null)
                {
                    System.Diagnostics.Trace.TraceWarning("保存CSV时数据源不能为空");
                    return false;
                }
                bool result = true;

                if (includeheader)
                {
                    //输出表头
                    var props = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    // The header lists the pair keys, which are the titles, in mapping order. The
                    // data lines use the pair values, which are the property paths, in the same
                    // order, so each column lines up with its title.
                    sw.WriteLine(string.Join(",", propertyMapping.Select(t=>t.Key).ToList()));
                }

                foreach (var model in src)
                {
                    // Values are joined with commas as returned by GetValueByPath, quoted when they
                    // contain a comma or a double quote.
                    string line = string.Join(",", propertyMapping.Select(t => EscapeCsvField(model.GetValueByPath(t.Value))));
                    sw.WriteLine(line);
                }
                return result;
            }
        }

        
        /// <summary>
        /// Saves the data to compress CSV file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="src">The source.</param>
        /// <param name="filepath">The filepath.</param>
        /// <param name="propertyMapping">The property mapping.</param>
        /// <returns></returns>
        public static bool SaveDataToCompressCSVFile<T>(IEnumerable<T> src, string filepath, IEnumerable<KeyValuePair<string, string>> propertyMapping)
        {
            // The CSV is first written to memory. ToArray still works after the StreamWriter has
            // closed the MemoryStream, and GzipHelper compresses those bytes before anything is
            // written to disk.
            using (System.IO.MemoryStream ss = new System.IO.MemoryStream())
            {
                SaveDataToCSVFile(src, ss, propertyMapping);
                byte[] b = GzipHelper.Compress(ss.ToArray());

                try
                {
                    FileHelper.EnsureDirectoryExist(filepath);
                    // FileMode.Create replaces any existing file with the compressed bytes.
                    using (System.IO.FileStream fs = new System.IO.FileStream(filepath, System.IO.FileMode.Create))
                    {
                        fs.Write(b, 0, b.Length);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// Reverses SaveDataToCompressCSVFile: the whole file is read and decompressed in memory,
        /// the first line is taken as the header, and later lines are split on commas. Unlike the
        /// save methods, read and decompression errors are not caught here and reach the caller.
        /// </summary>
        public static List<T> LoadCompressCSVDataFromFile<T>(string filepath)
        {
            using (System.IO.MemoryStream ss = new System.IO.MemoryStream(GzipHelper.DeCompress(System.IO.File.ReadAllBytes(filepath))))
            {
                DataTable tbl = null;
                // A StreamReader given no encoding reads UTF-8 and detects a byte order mark,
                // which matches the writer's default.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(ss))
                {
                    string str;
                    int startIndex = 0;
                    int line = 0;
                    while ((str = sr.ReadLine()) != null)
                    {
                        if (line > startIndex)
                            AddRowToTable(',', tbl, str);
                        else if (line == startIndex)
                            tbl = InitDataTable(true, ',', str);
                        line++;
                    }
                }
                // Turns the table into the result list through DtToList with the labelled property
                // map, the same route CsvToObject takes.
                return tbl.DtToList<T>(true, GetCsvMapper(typeof(T)));
            }
        }
    }
}
