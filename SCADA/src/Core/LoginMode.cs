namespace SCADA.OpcUa
{
    /// <summary>
    /// OPC UA 登录方式
    /// </summary>
    public enum LoginMode
    {
        Anonymous = 0,
        Ananymous = Anonymous,
        User = 1,
        Username = User,
        Certificate = 2,
    }
}
