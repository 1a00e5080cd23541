/*
 * Composes an XML command for an NPM mounter. A root element holds a Header carrying the command
 * name and result code 0, followed by an element named after the command that contains each
 * NPMCommand object converted by XmlHelper.
 */
using System.Collections.Generic;
using SCADA.Drive;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SCADA.SMT.NPM
{
    public class  NPMLNBCommand:BaseCmd
    {
        public string CommandName { get; set; }
        public int SeqID { get; set; }
        public List<object> NPMCommand { get; set; }


        public override List<byte> Encoding()
        {
            XElement xcommand = new XElement("root");
            xcommand.Add(XmlHelper.ToXElement(new Header { CommandName = this.CommandName,ResultCode=0},null));
            // A null CommandName, or one that is not a valid XML name, makes XElement throw.
            XElement ws1 = new XElement(CommandName);
            foreach(var item in NPMCommand)
            {
                ws1.Add(XmlHelper.ToXElement(item, null));
            }
            xcommand.Add(ws1);
            return null;
        }
    }
}
