namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    /// <summary>
    /// Namespaces lists all of the namespaces used by the Quickstart applications.
    /// </summary>
    public static class Namespaces
    {
        /// <summary>
        /// The UA namespace for the Reference UA Server.
        /// </summary>
        public const string ReferenceApplications = "http://opcfoundation.org/Quickstarts/ReferenceApplications";
    }
}
