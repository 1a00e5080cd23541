namespace SCADA.CommonLib.Helper
{
    /// <summary>
    /// Xml反序列化
    /// </summary>
    public static class XmlUtil
    {
        public static T Deserialize<T>(string xml)
        {
            return XmlHelper.Deserialize<T>(xml);
        }
    }
}
