/*
 * Uploads files to, and downloads them from, the /FileManage endpoints of SystemConfig.WebHost,
 * and describes the files stored there. RemoteFileManageHelper drives one WebClient per transfer
 * and relays its progress and completion events. After an upload it posts a FileManageModel
 * carrying the file's metadata. Downloads requested with an MD5 may arrive gzip-compressed and are
 * expanded into the target path. FileManageModel serves both as a listing row returned by
 * QueryFileList and as a handle whose Down call starts a download through a fresh helper.
 * FileManageQuery is the filter posted to list files.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Core.RemoteFileManage
{
    public class FileManageModel
    {
        IApp _app;
        public FileManageModel(IApp app)
        {
            _app = app;
        }

        [AutoViewProperty("ID", IsReadOnly = true)]
        public int ID { get; set; }
        [AutoViewProperty("文件名称", IsReadOnly = true)]

        public string FileName { get; set; }
        /// <summary>
        /// Size in bytes; FileSizeStr presents it in megabytes.
        /// </summary>
        public int FileSize { get; set; }

        [AutoViewProperty("文件大小", IsReadOnly = true)]
        [JsonIgnore]
        public string FileSizeStr
        {
            get
            {
                // Divides the byte count by 1024 twice and keeps two decimals, so 5,242,880 bytes
                // reads "5.00 MB" and 1,572,864 reads "1.50 MB".
                return ((double)FileSize / 1024d / 1024d).ToString("0.00 MB");
            }

        }
        public string MD5 { get; set; }

        [AutoViewProperty("创建者", IsReadOnly = true)]
        public string ClientName { get; set; }
        public string AppName { get; set; }


        public string FilePath { get; set; }

        [AutoViewProperty("文件类型", IsReadOnly = true)]
        public string FileType { get; set; }
        public string FileGroup { get; set; }


        [AutoViewProperty("上传时间", IsReadOnly = true)]
        public DateTime CreateTime { get; set; }

        [AutoViewProperty("备注")]

        public string Remark { get; set; }


        public event AsyncCompletedEventHandler DownloadFileCompleted;

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;



        /// <summary>
        /// Each call builds its own helper and hands it FilePath and MD5; a non-empty MD5 makes the
        /// helper ask for the compressed transfer. The helper's events are re-raised with this
        /// model as the sender.
        /// </summary>
        public void Down(string savePath)
        {
            RemoteFileManageHelper remoteFileHelper = new RemoteFileManageHelper() { RuntimeApp = _app };
            remoteFileHelper.DownloadProgressChanged += RemoteFileHelper_DownloadProgressChanged;
            remoteFileHelper.DownloadFileCompleted += RemoteFileHelper_DownloadFileCompleted;
            remoteFileHelper.DownLoadFile(FilePath, savePath, MD5);

        }

        private void RemoteFileHelper_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }

        private void RemoteFileHelper_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadFileCompleted?.Invoke(this, e);
        }
    }

    public class FileManageQuery
    {
        public string AppName { get; set; }
        public string FileGroup { get; set; }
        /// <summary>
        /// Derived from the display text of FileKind. Because FileKind is JsonIgnore'd, this string
        /// is the only file-type value the posted query carries.
        /// </summary>
        public string FileType
        {
            get
            {
                return EnumHelper.Display(FileKind);
            }
        }

        [JsonIgnore]
        public RemoteFileKind FileKind { get; set; }
        public string MD5 { get; set; }
    }

    public class RemoteFileManageHelper
    {
        public event UploadFileCompletedEventHandler UploadFileCompleted;

        public event UploadProgressChangedEventHandler UploadProgressChanged;

        public event AsyncCompletedEventHandler DownloadFileCompleted;

        public event DownloadProgressChangedEventHandler DownloadProgressChanged;


        public IApp RuntimeApp { get; set; }
        FileManageModel FileManageModel { get; set; }

        public async void UpLoadFile(string filePath, RemoteFileKind fileKind = RemoteFileKind.UnDefineFile, string fileRemark = null, string fileGroup = null)
        {
            string appName = RuntimeApp.RuntimeInfo.ProductId;
            var fileType = EnumHelper.Display(fileKind);
            var fullPath = Path.GetFullPath(filePath);
            var fileName = Path.GetFileNameWithoutExtension(fullPath);
            var Ext = Path.GetExtension(fullPath);
            var md5 = MD5Helper.GetFileMD5(fullPath);



            // The server path is FileManagement\{product}\{type}\{name}_{local time as
            // yyyyMMddHHmmss}_{md5}{ext}, so report.csv is stored as report_<14-digit
            // time>_<md5>.csv; the timestamp and hash keep repeated uploads of the same name
            // apart.
            var path = string.Format("FileManagement\\{0}\\{1}\\{2}_{3:yyyyMMddHHmmss}_{4}{5}", appName, fileType, fileName, DateTime.Now, md5, Ext);

            using (WebClient webClient = new WebClient())
            {
                webClient.UploadFileCompleted += Client_UploadFileCompleted;
                webClient.UploadProgressChanged += Client_UploadProgressChanged;
                webClient.UploadFileAsync(new Uri(RuntimeApp.SystemConfig.WebHost + "/FileManage/UpLoad?name=" + path), fullPath);
                // Keeps the metadata that Client_UploadFileCompleted posts once the transfer
                // succeeds. FilePath is the same server path used in the upload URL, which ties
                // the record to the stored bytes.
                this.FileManageModel = new FileManageModel(RuntimeApp)
                {
                    FileName = fileName + Ext,
                    FileSize = (int)new FileInfo(fullPath).Length,
                    FilePath = path,
                    MD5 = md5,
                    FileGroup = fileGroup,
                    FileType = fileType,
                    AppName = appName,
                    ClientName = RuntimeApp.SystemConfig.ComputerTag,
                    Remark = fileRemark

                };
            }
            await Task.Run(() =>
            {
                return true;
            });
        }

        public async void DownLoadFile(string serverFilePath, string filePath, string fileMd5 = null)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                client.DownloadProgressChanged += Client_DownloadProgressChanged;

                var savePath = filePath;
                // With a hash, the request asks for gzip, sends the hash in the file-id header and
                // saves to filePath plus ".ef". Without a hash, the bytes land directly in
                // filePath.
                if (!string.IsNullOrEmpty(fileMd5))
                {
                    client.Headers.Add("Accept-Encoding", "gzip,deflate");
                    client.Headers.Add("JALVEVIK-FileId", fileMd5);
                    savePath += ".ef";

                }

                await Task.Run(async () =>
                {
                    await Task.Delay(0);
                    // The third argument, the original filePath, comes back as e.UserState in
                    // Client_DownloadFileCompleted, which uses it as the target for expansion.
                    client.DownloadFileAsync(new Uri(RuntimeApp.SystemConfig.WebHost + "/FileManage/Down?name=" + serverFilePath), savePath, filePath);

                });
            }

        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled transfer shows the error and still raises completion. Every
            // branch of this handler raises DownloadFileCompleted exactly once.
            if (e.Error != null || e.Cancelled)
            {
                RuntimeApp?.ShowLongToast($"下载失败:{e.Error?.Message}", ControlStyle.Danger);
                DownloadFileCompleted?.Invoke(this, e);
                return;
            }
            var webclient = (WebClient)sender;
            var filePath = (string)e.UserState;
            var eicpfile = webclient.ResponseHeaders["JALVEVIK-FileId"];
            var coding = webclient.ResponseHeaders["Content-Encoding"];
            var fileName = webclient.ResponseHeaders["JALVEVIK-FileName"];
            // Expands only when the server echoed the file-id header and reported gzip encoding;
            // otherwise the saved file is left as downloaded.
            if (eicpfile?.Length > 0 && coding.Contains("gzip"))
            {
                string compressFile = filePath + ".ef";
                // If the .ef file is absent there is nothing to expand, so completion is raised
                // without the success toast.
                if (!File.Exists(compressFile))
                {
                    DownloadFileCompleted?.Invoke(this, e);
                    return;
                }
                UnCompressFile(filePath, compressFile);
            }
            RuntimeApp?.ShowLongToast("下载完成");
            DownloadFileCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// 获取文件清单
        /// </summary>
        /// <param name="fileQuery"></param>
        /// <returns></returns>
        public async Task<List<FileManageModel>> QueryFileList(FileManageQuery fileQuery)
        {
            WebApiHelper webApi = new WebApiHelper(RuntimeApp.SystemConfig.WebHost + "/FileManage/GetFileList");
            // Posts the query on a pool thread and returns the response's Data, the list of
            // matching files.
            var rpc = await Task.Run(() =>
             {
                 return webApi.POST<List<FileManageModel>>(fileQuery);

             });
            return rpc.Data;
        }

        private void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            UploadProgressChanged?.Invoke(this, e);

        }

        private void Client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                RuntimeApp?.ShowLongToast($"上传失败:{e.Error}", ControlStyle.Danger);

            }
            else
            {

                // The upload stores only the bytes; this second call registers the metadata.
                // Success is reported only when the call succeeded and also returned true.
                var rpc = new WebApiHelper(RuntimeApp.SystemConfig.WebHost + "/FileManage/UpdateFileMangementInfo").POST<RpcResponse<bool>>(this.FileManageModel);

                if (rpc.IsSucceed && (bool)rpc.Data)
                {

                    RuntimeApp?.ShowLongToast($"上传成功");
                }
                else
                {
                    RuntimeApp?.ShowLongToast($"上传失败:{rpc.Error}", ControlStyle.Danger);



                }

            }
            // Raised after both outcomes, so listeners have to inspect e.Error themselves.
            UploadFileCompleted?.Invoke(this, e);
        }






        /// <summary>
        /// Awaitable download: the bytes go to a temp file first, then are either gunzipped into
        /// filePath or copied over it, and the temp file is deleted either way. Any exception,
        /// including a failed request, is shown as a toast and not rethrown, so a finished task
        /// does not prove the file arrived.
        /// </summary>
        public async Task  AsyncDown(string serverFilePath, string filePath, string fileMd5 = null)
        {
            try
            {
                using (WebClient client = new  WebClient())
                 {
                     client.Headers.Add("Accept-Encoding", "gzip,deflate");
                     client.Headers.Add("JALVEVIK-FileId", fileMd5);

                     string tempFile = Path.GetTempFileName();

                     await client.DownloadFileTaskAsync(new Uri(RuntimeApp.SystemConfig.WebHost + "/FileManage/Down?name=" + serverFilePath), tempFile);

                     var eicpfile = client.ResponseHeaders["JALVEVIK-FileId"];
                     var coding = client.ResponseHeaders["Content-Encoding"];

                     if (eicpfile?.Length > 0 && coding.Contains("gzip"))
                     {

                         UnCompressFile(filePath, tempFile);
                     }
                     else
                     {
                         FileHelper.EnsureDirectoryExist(filePath);
                         File.Copy(tempFile, filePath, true);
                         File.Delete(tempFile);
                     }
                 }
            }
            catch (Exception ex)
            {

                RuntimeApp.ShowLongToast(ex.Message);
            }


        }


        /// <summary>
        /// Streams the gzip file through a 64 KiB buffer into filePath, truncating any existing
        /// file, and deletes the compressed file afterwards. The loop stops when Read returns 0 at
        /// the end of the stream.
        /// </summary>
        private static void UnCompressFile(string filePath, string compressFile)
        {

            FileHelper.EnsureDirectoryExist(filePath);
            using (FileStream fileStreamIn = new FileStream(compressFile, FileMode.Open))
            {
                using (FileStream fileStreamOut = new FileStream(filePath, FileMode.Create))
                {
                    using (System.IO.Compression.GZipStream gZipStream = new System.IO.Compression.GZipStream(fileStreamIn, System.IO.Compression.CompressionMode.Decompress))
                    {
                        int bufferLength = 65536;

                        int readLength = 0;

                        byte[] buffer = new byte[bufferLength];

                        while ((readLength = gZipStream.Read(buffer, 0, bufferLength)) > 0)
                        {
                            fileStreamOut.Write(buffer, 0, readLength);
                        }

                        gZipStream.Close();
                        fileStreamOut.Close();
                        fileStreamIn.Close();
                    }
                }
            }
            FileHelper.DeleteFile(compressFile);
        }
    }





}
