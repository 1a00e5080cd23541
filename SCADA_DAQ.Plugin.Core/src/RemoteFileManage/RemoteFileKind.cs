namespace SCADA_DAQ.Plugin.Core.RemoteFileManage
{
    /// <summary>
    /// 远程文件类型; its display text is the folder the file is filed under.
    /// </summary>
    public enum RemoteFileKind
    {
        UnDefineFile,
        设备配置文件,
    }
}
