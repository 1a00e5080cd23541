namespace SCADA.CommonCtrl
{
    /// <summary>
    /// 按钮种类: 决定工具栏按钮的默认标题与图标
    /// </summary>
    public enum ButtonKind
    {
        None,
        Add,
        Delete,
        Edit,
        Check,
        AutoCheck,
        Validate,
        Import,
        FileImport,
        Save,
        SaveData,
        Send,
        Prev,
        Light,
        Listener,
        IconOnly,
        NormalPhoto,
        BottomGrid,
        Clear,
        Refresh,
        Copy,
        Update,
        Search,
        Setup,
        Setting,
        Parameter,
        PathIcon,
        属性,
        启动,
        刷新,
        上传,
        上移,
        下移,
        下载,
        保存,
        复制,
        查询,
        重启,
        删除,
        网页,
        穿透,
    }

    /// <summary>
    /// 命令按钮的显示方式
    /// </summary>
    public enum DisplayModel
    {
        All,
        Text,
        Icon,
        IconOnly,
        IconAndText,
        Image,
        OnlyImage,
        Border,
        BeltAndImage,
        CommandLabel,
        大图模式,
    }
}
