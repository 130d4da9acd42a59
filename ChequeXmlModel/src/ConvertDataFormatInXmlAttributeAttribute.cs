using System;

namespace ChequeXmlModel
{
    /// <summary>
    /// Names the format in which a property's value is held in XML.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConvertDataFormatInXmlAttributeAttribute : Attribute
    {
        public ConvertDataFormatInXmlAttributeAttribute(DataFormatInXml inXmlFormat)
        {
            InXmlFormat = inXmlFormat;
        }

        public DataFormatInXml InXmlFormat { get; }
    }
}
