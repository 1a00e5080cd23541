// Stand-in for the OpcUaHelper FormUtils browse helper that SCADA.OpcUa carries as its own copy
// in namespace SCADA.OpcUa; compiled into SCADA.OpcUa (003). It browses through the stand-in
// session's Browse service.
using Opc.Ua;
using Opc.Ua.Client;
using System;

namespace SCADA.OpcUa
{
    public static class FormUtils
    {
        /// <summary>
        /// Browses every description and returns all references found; a failed browse throws when
        /// throwOnError is set and is skipped otherwise.
        /// </summary>
        public static ReferenceDescriptionCollection Browse(Session session, BrowseDescriptionCollection nodesToBrowse, bool throwOnError)
        {
            var references = new ReferenceDescriptionCollection();
            try
            {
                session.Browse(null, null, 0, nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos);
                ClientBase.ValidateResponse(results, nodesToBrowse);
                foreach (var result in results)
                {
                    if (StatusCode.IsBad(result.StatusCode))
                    {
                        continue;
                    }
                    references.AddRange(result.References);
                }
                return references;
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw;
                }
                return references;
            }
        }
    }
}
