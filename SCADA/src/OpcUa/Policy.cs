namespace SCADA.OpcUa
{
    /// <summary>
    /// OPC UA 安全认证策略
    /// </summary>
    public enum Policy
    {
        None,
        Basic128Rsa15,
        Basic256,
        Basic256Sha256,
    }
}
