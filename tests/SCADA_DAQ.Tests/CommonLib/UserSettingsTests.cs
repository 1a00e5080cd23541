using SCADA.CommonLib;
using SCADA.CommonLib.Helper;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SCADA_DAQ.Tests.CommonLib
{
    /// <summary>
    /// XmlUserConfig keeps one static document saved as UserConfig.xml beside the test assembly;
    /// every test touching it is in this class, in the serialized "Core" collection, so they never run beside
    /// services (RESTful, core) that save it too.
    /// </summary>
    [Collection("Core")]
    public class UserSettingsTests : IDisposable
    {
        private static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserConfig.xml");

        private static XElement WaitForSavedNode(string name)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    if (File.Exists(ConfigFile))
                    {
                        var node = XDocument.Load(ConfigFile).Root.Element(name);
                        if (node != null)
                        {
                            return node;
                        }
                    }
                }
                catch (IOException) { }
                catch (System.Xml.XmlException) { }
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void PlainAndEncryptedValuesRoundTripThroughTheFile()
        {
            XmlUserConfig.SetUserCfg("Test.Plain", "abc");
            XmlUserConfig.SetEncryptCfg("Test.Secret", "pass word");

            Assert.Equal("abc", WaitForSavedNode("Test.Plain")?.Value);
            var stored = WaitForSavedNode("Test.Secret")?.Value;
            Assert.False(string.IsNullOrEmpty(stored));
            Assert.DoesNotContain("pass word", stored);
            Assert.Equal("pass word", XmlUserConfig.GetEncyptCfg("Test.Secret", "default"));
            Assert.Equal("default", XmlUserConfig.GetEncyptCfg("Test.NoSecret", "default"));
        }

        [Fact]
        public void SystemConfigIsSavedAndLoadedFromTheGivenFile()
        {
            var config = XmlUserConfig.GetUserCfg("Test.SystemConfig", new SystemConfig() { WebServer = "127.0.0.1", WebServerPort = 7888 });
            config.ProductTitle = "采集测试";
            XmlUserConfig.SetUserCfg("Test.SystemConfig", config);

            var node = WaitForSavedNode("Test.SystemConfig");
            Assert.NotNull(node);
            var loaded = XmlHelper.NodeToObj<SystemConfig>(node.Elements().First());
            Assert.Equal("采集测试", loaded.ProductTitle);
            Assert.Equal("127.0.0.1", loaded.WebServer);
            Assert.Equal("http://127.0.0.1:7888", loaded.WebHost);

            // Create(path) loads that file, not the default one.
            var other = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                new XDocument(new XElement("root", new XElement("Test.OnlyInOther", "42"))).Save(other);
                XmlUserConfig.Create(other);
                Assert.Equal(42, XmlUserConfig.GetUserCfg("Test.OnlyInOther", 0));
            }
            finally
            {
                File.Delete(other);
                XmlUserConfig.Create(ConfigFile);
            }
        }

        public void Dispose()
        {
            // Let the pending save finish, then remove the file the tests wrote.
            Thread.Sleep(300);
            File.Delete(ConfigFile);
            File.Delete(ConfigFile + ".bak");
        }
    }
}
