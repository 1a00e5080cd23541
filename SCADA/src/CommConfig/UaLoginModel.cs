namespace SCADA.CommConfig
{
    /// <summary>
    /// OPC UA 登录方式(OpcUaCommConfig 使用)
    /// </summary>
    public enum UaLoginModel
    {
        [EnumDisplay("匿名")]
        Anonymous,
        [EnumDisplay("用户")]
        User,
        [EnumDisplay("证书")]
        CertifiCate,
    }
}
