using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace com.lordevan.Rows
{
    public class Utilities
    {
        /// <summary>
        /// Lower-case hex SHA-1 of the text's UTF-8 bytes.
        /// </summary>
        public string Sha1Hash(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// The text of xpath/name; the default when it is absent or empty, an error when it is required.
        /// </summary>
        public string ParseXmlDocument(XmlDocument doc, string xpath, XmlNamespaceManager ns, string name, string defaultValue, bool required)
        {
            string value = ParseXmlNode(doc, ns, xpath + "/" + name, null);
            if (value == null && required)
            {
                throw new SyradexException("The required element '" + name + "' is missing.");
            }
            return value ?? defaultValue;
        }

        /// <summary>
        /// The text of the element name below node; the default when it is absent or empty.
        /// </summary>
        public string ParseXmlNode(XmlNode node, XmlNamespaceManager ns, string name, string defaultValue)
        {
            XmlNode child = node.SelectSingleNode(name, ns);
            return (child == null || child.InnerText == "") ? defaultValue : child.InnerText;
        }
    }
}
