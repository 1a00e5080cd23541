// Stand-in for the OPC Foundation UA SDK (Opc.Ua.Configuration): ApplicationInstance, which checks
// the application's certificate and starts and stops its server (Opc.Ua.ServerBase, in-process).
using System.Threading.Tasks;

namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
        private ServerBase _server;

        public string ApplicationName { get; set; }

        public ApplicationType ApplicationType { get; set; }

        public ApplicationConfiguration ApplicationConfiguration { get; set; }

        /// <summary>
        /// The stand-in opens no secure channel, so no certificate is created or needed: a configured
        /// application with a certificate identifier has what it needs.
        /// </summary>
        public Task<bool> CheckApplicationInstanceCertificate(bool silent, ushort minimumKeySize, ushort lifeTimeInMonths)
        {
            if (ApplicationConfiguration == null)
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "ApplicationConfiguration must be specified.");
            }
            return Task.FromResult(ApplicationConfiguration.SecurityConfiguration?.ApplicationCertificate != null);
        }

        public Task Start(ServerBase server)
        {
            _server = server;
            return Task.Run(() => server.Start(ApplicationConfiguration));
        }

        public void Stop()
        {
            _server?.Stop();
            _server = null;
        }
    }
}
