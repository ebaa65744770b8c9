/*
 * Checks that XmlHelper reads an attribute's value and a child element's text by name. When the
 * attribute or child is missing, it must yield an empty string, not null.
 */
using System.Xml;
using Quavonix.Client.Opos.Helpers;
using Xunit;

namespace Quavonix.Client.Opos.Tests
{
    public class XmlHelperTests
    {
        [Fact]
        public void ReadsAnAttributeAndAChildsText_OrEmptyWhenAbsent()
        {
            var document = new XmlDocument();
            document.LoadXml("<drawer name=\"Front\"><printer>Receipt</printer></drawer>");
            var node = document.DocumentElement;

            Assert.Equal("Front", XmlHelper.GetXmlAttribute(node, "name"));
            Assert.Equal("Receipt", XmlHelper.GetChildNodeText(node, "printer"));
            Assert.Equal(string.Empty, XmlHelper.GetXmlAttribute(node, "port"));
            Assert.Equal(string.Empty, XmlHelper.GetChildNodeText(node, "port"));
        }
    }
}
