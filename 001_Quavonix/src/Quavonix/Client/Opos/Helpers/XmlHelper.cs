/*
 * Reads an attribute or child element of an XML node through a relative XPath query, returning an
 * empty string when nothing matches, so a missing node and an empty value look the same to
 * callers.
 */
using System.Xml;

namespace Quavonix.Client.Opos.Helpers
{
    public class XmlHelper
    {
        /// <summary>
        /// The private constructor stops instances of this static-only helper from being created.
        /// </summary>
        private XmlHelper() { }

        public static string GetXmlAttribute(XmlNode srcNode, string attributeName)
        {
            var cn = srcNode.SelectSingleNode(string.Format("./@{0}", attributeName));
            if (cn == null)
                return string.Empty;
            return cn.InnerText;
        }

        public static string GetChildNodeText(XmlNode srcNode, string childNodeName)
        {
            var cn = srcNode.SelectSingleNode(string.Format("./{0}", childNodeName));
            if (cn == null)
                return string.Empty;
            return cn.InnerText;
        }
    }
}
