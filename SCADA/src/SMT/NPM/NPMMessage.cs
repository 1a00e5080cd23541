/*
 * Decodes an NPM XML reply. It loads the bytes as a document, reads the Header under root to get
 * the command name, and looks for a type with exactly that simple name in the executing assembly.
 * It then deserializes every Element child of the command's element into that type and stores the
 * results in NPMCommand.
 */
using SCADA.Drive;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SCADA.SMT.NPM
{
    public class NPMMessage:BaseMessage
    {
        protected XDocument XmlDocment;

        public NPMMessage():base(null,null)
        {

        }
        public List<object> NPMCommand { get; set; }

        public override void Decoding(List<byte> responseMsg)
        {
            using (MemoryStream stream = new MemoryStream(responseMsg.ToArray()))
            {
                XmlDocment = XDocument.Load(stream);
                var root = XmlDocment.Element("root");
                var header = XmlHelper.Deserialize<Header>(root.Element("Header"));

                var types = Assembly.GetExecutingAssembly().GetTypes();
                var eles = root.Element(header.CommandName).Elements("Element");

                // First throws if no type has this name. If several types share the name across
                // namespaces, the first one found is used.
                Type type = types.Where(t => t.Name == header.CommandName).First();

                NPMCommand = eles.Select(p => XmlHelper.Deserialize(p, type, "Element")).ToList();
            }
        }
    }
}
