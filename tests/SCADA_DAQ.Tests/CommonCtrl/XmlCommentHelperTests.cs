using SCADA.CommonCtrl;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SCADA_DAQ.Tests.CommonCtrl
{
    /// <summary>
    /// The service screen shows each RPC method's summary and parameter notes from the XML documentation the
    /// compiler writes beside an assembly; this test assembly's own documentation file stands in for a plug-in's.
    /// </summary>
    public class XmlCommentHelperTests
    {
        /// <summary>
        /// Reads the values of one group.
        /// </summary>
        /// <param name="names">The <see cref="string"/> names to read.</param>
        /// <param name="count">How many were read.</param>
        /// <returns>true when all were read</returns>
        public static bool Read(List<string> names, ref int count) { return names != null; }

        /// <summary>
        /// Reads one value.
        /// </summary>
        /// <param name="name">The name to read.</param>
        public static bool Read(string name) { return name != null; }

        public static void Undocumented(int value) { }

        [Fact]
        public void SummaryAndParameterNotesComeFromTheDocumentationOfTheRightOverload()
        {
            var helper = new XmlCommentHelper();
            helper.LoadAll();
            var methods = typeof(XmlCommentHelperTests).GetMethods(BindingFlags.Public | BindingFlags.Static);
            var groupRead = methods.Single(m => m.Name == "Read" && m.GetParameters().Length == 2);
            var oneRead = methods.Single(m => m.Name == "Read" && m.GetParameters().Length == 1);

            Assert.Equal("Reads the values of one group.", helper.GetMethodComment(groupRead, "summary"));
            Assert.Equal("true when all were read", helper.GetMethodComment(groupRead, "returns"));
            Assert.Equal(new[] { "names=The String names to read.", "count=How many were read." },
                helper.GetParameterComments(groupRead).Select(p => p.Key + "=" + p.Value));
            Assert.Equal("Reads one value.", helper.GetMethodComment(oneRead, "summary"));

            var undocumented = typeof(XmlCommentHelperTests).GetMethod(nameof(Undocumented));
            Assert.Equal("", helper.GetMethodComment(undocumented, "summary"));
            Assert.Equal(new[] { "value=" }, helper.GetParameterComments(undocumented).Select(p => p.Key + "=" + p.Value));
        }
    }
}
