/*
 * Builds an OPC UA server configuration from an OpcUAServerConfig, checks the application
 * certificate, and starts a StandardUAServer on the configured port. CreateServerInstance does all
 * of this in one pass and keeps the resulting ApplicationInstance, which Stop later uses to shut
 * the server down. OpcUaServer drives it: it stops any previous instance, makes a fresh
 * OpcuaManagement and waits on CreateServerInstance in a worker thread, where a catch logs the
 * exception rethrown here. Optional debug logging forwards the OPC UA stack's trace output to the
 * application logger.
 */
using Opc.Ua;
using Opc.Ua.Configuration;
using SCADA.CommonLib;
using LoggerHelper = SCADA.CommonLib.LoggerHelper;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace SCADA_DAQ.Plugin.Machine.OpcUa
{
    public class OpcuaManagement
    {
        /// <summary>
        /// Null until CreateServerInstance gets as far as building the instance; Stop relies on
        /// that to do nothing for an instance that never started.
        /// </summary>
        ApplicationInstance application;

        
        /// <summary>
        /// Any failure is printed in red to the console and rethrown, so the caller still sees it;
        /// because OpcUaServer waits on the returned task, the rethrown exception reaches it
        /// wrapped in an AggregateException.
        /// </summary>
        public async Task CreateServerInstance(OpcUAServerConfig config)
        {
            try
            {

                ApplicationConfiguration config_ = new ApplicationConfiguration()
                {
                    ApplicationName = config.ServerName,
                    ApplicationUri = Utils.Format("urn:{0}:Opcua", Dns.GetHostName()),
                    ApplicationType = ApplicationType.Server,


                    ServerConfiguration = new ServerConfiguration
                    {
                        BaseAddresses = { $"opc.tcp://localhost:{config.Port}" },
                        MinRequestThreadCount = 5,
                        MaxRequestThreadCount = 100,
                        MaxQueuedRequestCount = 200,
                        MaxRegistrationInterval = -1,
                        SecurityPolicies = new ServerSecurityPolicyCollection
                        {
                             new ServerSecurityPolicy
                            {
                                // Three policies, each offered in both Sign and SignAndEncrypt
                                // mode, make six security options; no entry uses mode None, and
                                // the user token list below offers only user name and certificate
                                // logins.
                                SecurityMode = MessageSecurityMode.Sign,
                                SecurityPolicyUri = SecurityPolicies.Basic256Sha256
                            },

                            new ServerSecurityPolicy
                            {
                                SecurityMode = MessageSecurityMode.SignAndEncrypt,
                                SecurityPolicyUri = SecurityPolicies.Basic256Sha256
                            },

                           new ServerSecurityPolicy
                            {
                                SecurityMode = MessageSecurityMode.Sign,
                                SecurityPolicyUri = SecurityPolicies.Aes128_Sha256_RsaOaep
                            },

                            new ServerSecurityPolicy
                            {
                                SecurityMode = MessageSecurityMode.SignAndEncrypt,
                                SecurityPolicyUri = SecurityPolicies.Aes128_Sha256_RsaOaep
                            },


                            new ServerSecurityPolicy
                                                        {
                                                            SecurityMode = MessageSecurityMode.Sign,
                                                            SecurityPolicyUri = SecurityPolicies.Aes256_Sha256_RsaPss
                                                        },

                            new ServerSecurityPolicy
                            {
                                SecurityMode = MessageSecurityMode.SignAndEncrypt,
                                SecurityPolicyUri = SecurityPolicies.Aes256_Sha256_RsaPss
                            }

                        },
                        UserTokenPolicies =
                        new UserTokenPolicyCollection(
                                new[] {
                                new UserTokenPolicy(UserTokenType.UserName),
                                new UserTokenPolicy(UserTokenType.Certificate)
                                })
                    },
                    SecurityConfiguration = new SecurityConfiguration()
                    {
                        ApplicationCertificate = new CertificateIdentifier()
                        {
                            StoreType = @"Directory",
                            StorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\MachineDefault",
                            SubjectName = Utils.Format(@"CN={0}, DC={1}", config.ServerName, "localhost")
                        },
                        TrustedIssuerCertificates = new CertificateTrustList
                        {
                            StoreType = @"Directory",
                            StorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\UA Certificate Authorities"
                        },

                        TrustedPeerCertificates = new CertificateTrustList
                        {
                            StoreType = @"Directory",
                            StorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\UA Applications"
                        },

                        RejectedCertificateStore = new CertificateTrustList
                        {
                            StoreType = @"Directory",
                            StorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\RejectedCertificates"
                        },

                        AutoAcceptUntrustedCertificates = false,
                        AddAppCertToTrustedStore = true
                    },
                    TransportConfigurations = new TransportConfigurationCollection(),
                    TransportQuotas = new TransportQuotas
                    {
                        OperationTimeout = 15000
                    },
                    ClientConfiguration = new ClientConfiguration
                    {
                        DefaultSessionTimeout = 60000

                    },
                    TraceConfiguration = new TraceConfiguration
                    {
                        DeleteOnLoad = true
                    },

                };
                // Validation runs before the configuration is read below or handed to the
                // ApplicationInstance, so the validator hook and the certificate check work on the
                // validated configuration.
                await config_.Validate(ApplicationType.Server);

                // Runs only when auto-accept is switched on in the security configuration above.
                if (config_.SecurityConfiguration.AutoAcceptUntrustedCertificates)
                {
                    config_.CertificateValidator.CertificateValidation += (CertificateValidator s, CertificateValidationEventArgs e) =>
                    {
                        // Accepts a peer certificate only when its error is
                        // BadCertificateUntrusted; any other certificate error still leads to
                        // rejection.
                        e.Accept = (e.Error.StatusCode == StatusCodes.BadCertificateUntrusted);
                    };
                }
                application = new ApplicationInstance
                {
                    ApplicationName = config.ServerName,
                    ApplicationType = ApplicationType.Server,
                    ApplicationConfiguration = config_
                };
                // A false result is only written to the console; startup carries on to
                // application.Start regardless.
                bool haveAppCertificate = await application.CheckApplicationInstanceCertificate(false, (ushort)0, (ushort)600);
                if (!haveAppCertificate)
                {
                    Console.WriteLine("OPCUA 服务端,证书验证失败!");
                }

                var server = new DiscoveryServerBase();

                // Only with OutPutDebugLog set does the stack's trace output go to a logger named
                // UAServer.
                if (config.OutPutDebugLog)
                {
                    var logger = LoggerHelper.Logger.CreateLogger("UAServer");
                    Utils.Tracing.TraceEventHandler += new EventHandler<TraceEventArgs>((object sender, TraceEventArgs args) =>
                    {
                        // Starts as the raw format string, so a message whose arguments do not
                        // match its placeholders is still logged unformatted instead of being
                        // dropped.
                        string formattedMessage = args.Format;
                        try
                        {
                            formattedMessage = String.Format(args.Format, args.Arguments);
                        }
                        catch (Exception)
                        {

                        }
                        // A trace mask of 1 goes to Error, 2 to Info, and every other mask value
                        // to Debug.
                        switch (args.TraceMask)
                        {
                            case 1:
                                logger.Error(formattedMessage);
                                break;
                            case 2:
                                logger.Info(formattedMessage);
                                break;
                            default:
                                logger.Debug(formattedMessage);
                                break;
                        }
                    });
                }
                // Waiting here blocks until the server has started, so a startup failure reaches
                // the catch below before the method returns.
                application.Start(new StandardUAServer()).Wait();



            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(String.Format("启动OPC-UA服务端触发异常:{0}", ex));
                Console.ResetColor();
                // The bare throw keeps the original exception and its stack, so OpcUaServer's
                // handler can log the failure.
                throw;
            }
        }

        internal void Stop()
        {
            // Does nothing when no instance was created, for example when CreateServerInstance
            // failed before building it or was never called.
            application?.Stop();
        }
    }
}
