/*
 * Serves a file area under Content/FileManage over Web API: download, multipart upload and delete
 * of single paths, plus a JSON register of file metadata kept in FileMangementInfo.json in that
 * same folder. The folder is resolved against the process's current directory. Every action that
 * takes a name maps it through GetManagedPath, which yields null for anything that would land
 * outside the area. A null result makes the request fail or the file count as absent. GetFileList
 * and UpdateFileMangementInfo share one static lock, so reading and rewriting the register never
 * interleave within this process. ReleaseInfo, with its FileUnit list, is bound from the body of
 * AppReleaseLog.
 */
using log4net;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using SCADA.CommonLib.LoggerHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using SCADA_DAQ.Plugin.RESTful.Models;
using SCADA_DAQ.Plugin.Core.RemoteFileManage;

namespace SCADA_DAQ.Plugin.RESTful.Controllers
{
    public class ReleaseInfo
    {
        public int ID { get; set; }

        /// <summary>
        /// Each Column attribute gives the stored column name for its property.
        /// </summary>
        [Column("AppName_Str")]
        public string AppName { get; set; }
        [Column("ReleaseIndex_Int")]
        public int ClientVersion { get; set; }
        [Column("StartUpPath_Str")]
        public string StartUpPath { get; set; }
        [Column("MainFileVersion_Str")]
        public string MainFileVersion { get; set; }
        [Column("UpdateContent_Str")]
        public string UpdateContent { get; set; }
        /// <summary>
        /// Derived from FileList rather than stored: a null list gives 0, and a release with three
        /// FileUnit entries reports 3.
        /// </summary>
        [Column("FileCount_Int")]
        public int FileCount
        {
            get
            {
                if (FileList != null)
                    return FileList.Count;
                return 0;
            }

        }

        public List<FileUnit> FileList { get; set; }

    }

    public class FileUnit
    {
        [Column("ReleaseId_Int")]
        public int ReleaseId { get; set; }
        [Column("FileRelativePath_Str")]
        public string FileRelativePath { get; set; }
        [Column("VersionId_Str")]
        public string VersionId { get; set; }
        [Column("MD5_Str")]
        public string MD5 { get; set; }
        [Column("Priority_Int")]
        public int Priority { get; set; }
        /// <summary>
        /// These two carry no Column attribute, unlike the fields above.
        /// </summary>
        public string FileVersionInServer { get; set; }
        public bool VersionIsMatch { get; set; }
    }


    /// <summary>
    /// 文件清单查询(006 FileManageQuery 发送的字段)
    /// </summary>
    public class FileListQuery
    {
        /// <summary>
        /// A null or empty field places no restriction in GetFileList; a set field must match
        /// exactly.
        /// </summary>
        public string AppName { get; set; }
        public string FileGroup { get; set; }
        public string FileType { get; set; }
        public string MD5 { get; set; }
    }

    public class FileManageController : ApiController
    {
        private ILog Log = Logger.CreateLogger("FileManage");
        /// <summary>
        /// Static because Web API creates a new controller for each request, so an instance lock
        /// would not serialize the register's read-modify-write across requests.
        /// </summary>
        private static readonly object FileInfoLock = new object();

        [HttpGet]
        public HttpResponseMessage Down([FromUri] string name)
        {
            // 获取文件夹
            var filePath = this.GetManagedPath(name);
            var result = Path.GetFileName(filePath);
            // 设置HttpResponseMessage
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            // A rejected name or a missing file still yields 200 OK with no content, so callers
            // must check for a body.
            if (filePath != null && File.Exists(filePath))
            {
                // Only the header's presence selects the compressed branch; its value in the
                // request is not read.
                if (Request.Headers.Contains("JALVEVIK-FileId"))
                {
                    // 带文件标识(MD5)的下载: 压缩传输,客户端存为 .ef 后解压
                    response.Content = new ByteArrayContent(GzipHelper.Compress(File.ReadAllBytes(filePath)));
                    response.Content.Headers.ContentEncoding.Add("gzip");
                    // The MD5 is computed over the file on disk, not over the compressed bytes
                    // sent.
                    response.Headers.Add("JALVEVIK-FileId", MD5Helper.GetFileMD5(filePath));
                }
                else
                {
                    // FileShare.Read lets other readers open the file while it is streamed; the
                    // stream is handed to StreamContent and is not closed here.
                    FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    response.Content = new StreamContent(fs);
                }
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // The name is URL-encoded so non-ASCII names survive in headers;
                // WebUtility.UrlEncode also turns a space into '+'.
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = WebUtility.UrlEncode(result)
                };
                // Browsers hide non-simple response headers from scripts under CORS unless they
                // are listed here.
                response.Headers.Add("Access-Control-Expose-Headers", "FileName");
                response.Headers.Add("FileName", WebUtility.UrlEncode(result));
            }

            return response;
        }


        [HttpPost]
        public async Task<string> UpLoad([FromUri] string name)
        {
            var result = "";
            var filePath = this.GetManagedPath(name);
            if (filePath == null)
            {
                // Names outside the managed area are refused with 400 before anything is written.
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }
            // Must precede the FileStream below, because FileMode.Create does not create missing
            // folders.
            FileHelper.EnsureDirectoryExist(filePath);

            // Buffers every part in memory before any of them is written to disk.
            MultipartMemoryStreamProvider provider = new MultipartMemoryStreamProvider();
            await Request.Content.ReadAsMultipartAsync(provider);

            // Only parts whose Content-Disposition carries a file name count as files, so plain
            // form fields are skipped.
            var uploadFiles = provider.Contents.Where(c => c.Headers.ContentDisposition.FileName != null);
            foreach (var file in uploadFiles)
            {
                // Every file part goes to the same target path, and FileMode.Create truncates it,
                // so with several file parts the file ends up holding the last one.
                using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    var st = await file.ReadAsStreamAsync();
                    st.CopyTo(fs);
                }
            }

            // An empty string signals success; failures surface as exceptions such as the 400
            // above.
            return await Task.FromResult(result);
        }

        [HttpPost]
        public string DeleteFile([FromUri] string name)
        {
            string fileName = name;
            if(fileName == null) return "false";
            string serverPath = this.GetManagedPath(fileName);
            if (serverPath == null) return "false";
            // Removes the file, a companion file with a ".deploy" suffix, and a directory of the
            // same name together with its contents.
            if (File.Exists(serverPath))
            {
                File.Delete(serverPath);
            }
            if (File.Exists(serverPath + ".deploy"))
            {
                File.Delete(serverPath + ".deploy");
            }
            if (Directory.Exists(serverPath))
            {
                Directory.Delete(serverPath,true);
            }
            // Success is judged by re-checking all three paths. "true" therefore means none
            // remain, including when none existed to begin with.
            if (File.Exists(serverPath) || File.Exists(serverPath + ".deploy") || Directory.Exists(serverPath))
            {
                return "false";
            }
            else
            {
                return "true";
            }

        }

        [HttpPost]
        public string AppReleaseLog([FromBody] ReleaseInfo release)
        {
            try
            {
                return "true";
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return "false";
        }
        /// <summary>
        /// 文件清单: 已登记且文件仍在的文件,按登记先后
        /// </summary>
        [HttpPost]
        public List<FileManageModel> GetFileList([FromBody] FileListQuery query)
        {
            lock (FileInfoLock)
            {
                // query itself may be null, hence query?. on each criterion. Entries whose file
                // has vanished are dropped; a rejected path becomes "" so File.Exists returns
                // false. Results keep the register's order.
                return this.LoadFileInfos().Where(t => (string.IsNullOrEmpty(query?.AppName) || t.AppName == query.AppName)
                    && (string.IsNullOrEmpty(query?.FileGroup) || t.FileGroup == query.FileGroup)
                    && (string.IsNullOrEmpty(query?.FileType) || t.FileType == query.FileType)
                    && (string.IsNullOrEmpty(query?.MD5) || t.MD5 == query.MD5)
                    && File.Exists(this.GetManagedPath(t.FilePath) ?? "")).ToList();
            }
        }

        /// <summary>
        /// 登记/更新已上传文件的信息(按FilePath),首次登记时分配ID和上传时间
        /// </summary>
        [HttpPost]
        public RpcResponse<bool> UpdateFileMangementInfo([FromBody] FileManageModel info)
        {
            // A null info gives a null path here, so the request fails with a not-found error
            // before the lock is taken.
            var filePath = this.GetManagedPath(info?.FilePath);
            if (filePath == null || !File.Exists(filePath))
            {
                return new RpcResponse<bool>() { IsSucceed = false, Timestamp = DateTime.Now, Error = new Error("文件不存在") };
            }
            lock (FileInfoLock)
            {
                // The whole register is reloaded, changed and rewritten inside the lock.
                var list = this.LoadFileInfos();
                // Matching is by exact FilePath string, so the same file written with other casing
                // or separators becomes a second entry.
                var old = list.FirstOrDefault(t => t.FilePath == info.FilePath);
                // An existing entry keeps its ID. A new one gets 1 on an empty register, or one
                // past the highest ID: IDs 1 and 4 give 5.
                info.ID = old?.ID ?? (list.Count == 0 ? 1 : list.Max(t => t.ID) + 1);
                info.CreateTime = old?.CreateTime ?? DateTime.Now;
                // Replacing in place keeps the entry's position, so GetFileList order stays that
                // of first registration.
                if (old == null) list.Add(info); else list[list.IndexOf(old)] = info;
                File.WriteAllText(this.GetFileInfoPath(), JsonHelper.JsonSerialize(list));
            }
            return true;
        }

        private string GetFileInfoPath()
        {
            return this.GetRunPath() + "FileMangementInfo.json";
        }

        private List<FileManageModel> LoadFileInfos()
        {
            var infoPath = this.GetFileInfoPath();
            // A missing register reads as an empty list.
            return File.Exists(infoPath) ? JsonHelper.JsonDeserialize<List<FileManageModel>>(File.ReadAllText(infoPath)) : new List<FileManageModel>();
        }

        private string GetRunPath()
        {
            // Relative path: it resolves against the current directory, not the program folder.
            return Path.Combine("Content", "FileManage") + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Maps a client-supplied relative name to an absolute path inside the managed area, or to
        /// null.
        /// </summary>
        private string GetManagedPath(string name)
        {
            if (name == null) return null;
            string basePath = Path.GetFullPath(this.GetRunPath());
            string fullPath;
            try
            {
                // Backslashes become the platform separator, and GetFullPath collapses '..'
                // segments; a name that makes it throw yields null.
                fullPath = Path.GetFullPath(basePath + name.Replace('\\', Path.DirectorySeparatorChar));
            }
            catch (Exception)
            {
                return null;
            }
            // Prefix test ignoring case: "a\b.txt" maps to .../FileManage/a/b.txt and is kept,
            // while "..\x" resolves to .../Content/x and is refused. The base ends in a separator,
            // so a sibling such as FileManageOld does not pass.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }
    }
}
