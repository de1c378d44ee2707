using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The XML that the courier network posts: &lt;EnsendaTransaction&gt; with an &lt;Event&gt; a shipment event.
    /// </summary>
    public class EnsendaTransaction
    {
        [XmlElement("Event")]
        public List<EnsendaEvent> Events { get; set; } = new List<EnsendaEvent>();

        public EnsendaTransaction Deserialize(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (EnsendaTransaction)new XmlSerializer(typeof(EnsendaTransaction)).Deserialize(reader);
            }
        }
    }
}
