/*
 * Wraps one remote file record for display and download. Load copies the fields of a
 * FileManageModel into plain properties, and the two commands built in the constructor choose a
 * save path and call Down. Down starts a download through a new RemoteFileManageHelper and relays
 * its progress and completion events with this object as the sender. AsyncDown awaits the helper
 * instead and raises none of these events.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using SCADA.CommonCtrl;
using SCADA.CommonCtrl.Wpf;
using SCADA.CommonCtrl.WpfHelper;
using SCADA.CommonLib;
using SCADA_DAQ.Plugin.Core.RemoteFileManage;

namespace SCADA_DAQ.Plugin.CoreUI.RemoteFileManage
{
    public class FileManageViewModel
    {
        private IApp _app;

        public event AsyncCompletedEventHandler DownloadFileCompleted;

        public event System.Net.DownloadProgressChangedEventHandler DownloadProgressChanged;

        public event EventHandler BeginDownLoad;

        public FileManageViewModel(IApp app)
        {
            // Downloads only when DownLoadSavePath is set. Otherwise it writes an error to the
            // trace and nothing appears on screen.
            DownLoadCommand = new DelegateCommand(()=> {
                if (!string.IsNullOrEmpty(DownLoadSavePath))
                {
                    Down(DownLoadSavePath);
                }
                else
                {
                    System.Diagnostics.Trace.TraceError("请设定下载保存路径");
                }
            }, () => true)
            { ButtonStyle = ControlStyle.Default, Icon = NormalIcon.CreateIcon("Material.CloudDownloadOutline", ControlStyle.Default) };
            // Uses SaveAsPath when it is set; otherwise it asks the user for a path, suggesting
            // FileName. If the dialog yields null or empty, no download starts.
            SaveAsCommand = new DelegateCommand(() => {
                var savePath = this.SaveAsPath;
                if(string.IsNullOrEmpty(savePath))
                {
                    savePath = DialogHelper.GetSaveFilePath(this.FileName, SCADA.CommonLib.FileType.AllFile);
                }
                if (!string.IsNullOrEmpty(savePath))
                {
                    Down(savePath);
                }
            }, () => true)
            { ButtonStyle = ControlStyle.Default, Icon = NormalIcon.CreateIcon("Material.ContentSaveAllOutline", ControlStyle.Default) };
            // _app is set after the commands are built, which works because the lambdas read it
            // only when they run Down.
            _app = app;
        }

        /// <summary>
        /// Copies eleven fields from the model. The commands, the save paths and the computed
        /// FileSizeStr are left as they are.
        /// </summary>
        public void Load(FileManageModel manageModel)
        {
            this.ID = manageModel.ID;
            this.FileName = manageModel.FileName;
            this.FileSize = manageModel.FileSize;
            this.MD5 = manageModel.MD5;
            this.CreateTime = manageModel.CreateTime;
            this.ClientName = manageModel.ClientName;
            this.AppName = manageModel.AppName;
            this.FilePath = manageModel.FilePath;
            this.FileType = manageModel.FileType;
            this.FileGroup = manageModel.FileGroup;
            this.Remark = manageModel.Remark;
        }

        [AutoViewProperty("ID",IsReadOnly =true)]
        public int ID { get; set; }

        [AutoViewProperty("文件名称", IsReadOnly = true)]
        public string FileName { get; set; }

        public int FileSize { get; set; }

        [AutoViewProperty("文件大小", IsReadOnly = true)]
        public string FileSizeStr { get => (FileSize*1d/1024/1024).ToString("0.00 MB"); }

       
        public string MD5 { get; set; }

        [AutoViewProperty("创建者", IsReadOnly = true)]
        public string ClientName { get; set; }
         
        public string AppName { get; set; }

       
        public string FilePath { get; set; }

        [AutoViewProperty("文件类型", IsReadOnly = true)]
        public string FileType { get; set; }

        [AutoViewProperty("文件组")]
        public string FileGroup { get; set; }

        [AutoViewProperty("上传时间",IsReadOnly =true)]
        public DateTime CreateTime { get; set; }

        [AutoViewProperty("备注")]
        public string Remark { get; set; }

        [AutoViewProperty("下载")]
        [JsonIgnore]
        public ICommand DownLoadCommand { get; set; }

        [AutoViewProperty("另存为")]
        [JsonIgnore]
        public ICommand SaveAsCommand { get; set; }

        [AutoViewProperty("比较")]
        [JsonIgnore]
        public ICommand CompareCommand { get; set; }

        public string DownLoadSavePath { get; set; }

        public string SaveAsPath { get; set; }

        /// <summary>
        /// Each call makes its own helper, and the handlers attach to that instance only.
        /// BeginDownLoad fires before the handlers are attached and the transfer starts, and the
        /// file path and MD5 are passed to the helper.
        /// </summary>
        public void Down(string savePath)
        {
            var remoteHelper = new RemoteFileManageHelper() { RuntimeApp = this._app };
            BeginDownLoad?.Invoke(this, new EventArgs());
            remoteHelper.DownloadProgressChanged += RemoteFileHelper_DownloadProgressChanged;
            remoteHelper.DownloadFileCompleted += RemoteFileHelper_DownloadFileCompleted;
            remoteHelper.DownLoadFile(this.FilePath, savePath, this.MD5);
        }

        /// <summary>
        /// Awaits the helper directly. No BeginDownLoad, progress or completion event of this class
        /// is raised.
        /// </summary>
        public async Task AsyncDown(string savePath)
        {
            await new RemoteFileManageHelper() { RuntimeApp = this._app }.AsyncDown(this.FilePath, savePath,this.MD5);
        }
        /// <summary>
        /// Relays the helper's event with this view model as the sender, so listeners see which
        /// file it belongs to.
        /// </summary>
        private void RemoteFileHelper_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }
        private void RemoteFileHelper_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadFileCompleted?.Invoke(this, e);
        }
    }
}
