/*
 * Turns one server reply into the shared ResponseObject. When the reply produced list content, it
 * wraps that content as a standalone XML document with a LIST root.
 */
using System.IO;
using System.Text;

namespace CustomBandObjectLib
{
    public class ResponseParser
    {
        ResponseObject obj = null;

        public ResponseParser()
        {
            obj = new ResponseObject();
        }

        public ResponseObject DoParse(ref Stream stream, Protocol.Commands command)
        {
            // Cleared first, so a reply without entries leaves List null instead of keeping the
            // previous list.
            obj.List = null;

            new XMLReader(ref obj, ref stream, command);

            if (obj.List != null)
            {
                StringBuilder stb = new StringBuilder();

                stb.Insert(0, "<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>");
                stb.Append("<LIST>");
                stb.Append(obj.List);
                stb.Append("</LIST>");
                
                obj.List = null;

                obj.List = stb.ToString();
            }

            return obj;
        }
    }
}
