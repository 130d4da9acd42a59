/*
 * Maps a cheque's XML to objects: the root's E element becomes ChequeTotal, whose list holds Tax
 * entries. Tax does its own XML reading and writing by handing itself to XmlSerializeHelper. The
 * TX and TXSM attribute marks and the DecimalMultipliedByHundred format mark sit on its
 * properties.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ChequeXmlModel
{
    public class ChequeXmlModel
    {
        [XmlElement("E")]
        public ChequeTotal Total { get; set; }
    }

    /// <summary>
    /// E has no XML mapping of its own; TryDeserializeString maps its TX elements to Tax.
    /// </summary>
    public class ChequeTotal
    {
        public List<Tax> E { get; set; } = new List<Tax>();
    }

    public class Tax : IXmlSerializable
    {
        [XmlAttribute("TX")]
        public int Code { get; set; }

        [XmlAttribute("TXSM")]
        [ConvertDataFormatInXmlAttribute(DataFormatInXml.DecimalMultipliedByHundred)]
        public decimal Sum { get; set; }

        /// <summary>
        /// IXmlSerializable implementations that supply no schema return null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializeHelper.ParseCurrentNodeAndSetProperies(reader, this);
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializeHelper.WriteXmlNodeFromProperies(writer, this);
        }
    }
}
