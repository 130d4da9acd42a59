/*
 * Reads and writes XML nodes by reflection, driven by the XmlAttribute and XmlElement attributes
 * on model properties. ConvertDataFormatInXmlAttribute chooses how decimals and dates are
 * converted. ParseCurrentNodeAndSetProperies fills an object from the reader's current element: it
 * sets attribute-mapped properties, then creates and recursively fills objects for child elements,
 * then moves the reader past the element. WriteXmlNodeFromProperies goes the other way: it writes
 * the properties as attributes into an element the caller has already opened, then writes list
 * items as child elements. Both methods use stub.GetType(), so the recursive calls, which pass
 * object-typed items, reflect on the runtime type.
 */
using ChequeXmlModel.Extensions;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace ChequeXmlModel
{
    public static class XmlSerializeHelper
    {
        /// <summary>
        /// Attributes that match no property's XmlAttribute name are skipped. When this method
        /// returns, the reader may still be positioned on an attribute node.
        /// </summary>
        private static void ReadAllAttributes<T>(XmlReader reader, T stub)
        {
            var properies = stub.GetType().GetProperties();

            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                var prop = properies.FirstOrDefault(prop => prop.GetCustomAttribute<XmlAttributeAttribute>()?.AttributeName == reader.Name);

                var xmlAttribute = prop?.GetCustomAttribute<XmlAttributeAttribute>();
                if (xmlAttribute != null)
                {
                    var convertOption = prop.GetCustomAttribute<ConvertDataFormatInXmlAttributeAttribute>(); //може бути не вказаний, що буде равно Default
                    // A property without ConvertDataFormatInXmlAttribute is converted with
                    // NoSpecialConvert.
                    var xmlData = ConvertDataFromXml(reader.GetAttribute(i), prop.PropertyType, convertOption != null ? convertOption.InXmlFormat : DataFormatInXml.NoSpecialConvert);
                    prop.SetValue(stub, xmlData);
                }
            }
        }

        /// <summary>
        /// Decimals always go through ToDecimalXmlFormat. DateTime is parsed exactly only for
        /// LongDateTime or ShortDate. Every other case, including a DateTime with no date format,
        /// uses Convert.ChangeType with the current culture.
        /// </summary>
        private static object ConvertDataFromXml(string data, Type resultType, DataFormatInXml convertOption = DataFormatInXml.NoSpecialConvert)
        {
            if (resultType == typeof(decimal))
            {
                return data.ToDecimalXmlFormat(convertOption);
            }
            if (resultType == typeof(DateTime))
            {
                if (convertOption == DataFormatInXml.LongDateTime) return data.ToDateTimeXmlFormat();
                if (convertOption == DataFormatInXml.ShortDate) return data.ToDateOnlyXmlFormat();
            }

            return Convert.ChangeType(data, resultType);
        }

        public static void ParseCurrentNodeAndSetProperies<T>(XmlReader reader, T stub)
        {
            var properies = stub.GetType().GetProperties();

            // This is read before the attributes are visited, because IsEmptyElement returns false
            // while the reader sits on an attribute.
            var isEmptyElement = reader.IsEmptyElement;
            ReadAllAttributes(reader, stub);
            if (reader.NodeType == XmlNodeType.Attribute)
                reader.MoveToElement();

            if (!isEmptyElement)
            {
                // This moves the reader to the first child node, whose Name selects the property
                // below.
                reader.Read();

                XmlElementAttribute elementAttribute = null;

                // The lambda sets elementAttribute as a side effect. FirstOrDefault stops at the
                // first property with an exact XmlElementAttribute whose ElementName equals the
                // child's name, so elementAttribute belongs to the returned prop.
                var prop = properies.FirstOrDefault(prop =>
                {
                    var attributes = prop.GetCustomAttributes().Where(a => a.GetType() == typeof(XmlElementAttribute));
                    if (attributes != null && attributes.Count() > 0)
                        elementAttribute = attributes.FirstOrDefault(att => ((XmlElementAttribute)att).ElementName == reader.Name) as XmlElementAttribute;

                    return attributes?.FirstOrDefault(x => ((XmlElementAttribute)x).ElementName == reader.Name) != null;
                });

                if (elementAttribute != null)
                {

                    // Generic properties are treated as lists. The list must already be created on
                    // stub, because it is read and added to, never assigned.
                    if (prop.PropertyType.IsGenericType)
                    {
                        //обработка List
                          var list = (IList)prop.GetValue(stub);
                          // The item type comes from XmlElementAttribute.Type, not from the list's
                          // generic argument. Activator needs a parameterless constructor for it.
                          Type listArgumentType = elementAttribute.Type;

                          // Each recursive call moves past one child. Every following sibling is
                          // read as an item until the parent's end tag is reached, whatever the
                          // sibling's name.
                          while (reader.NodeType != XmlNodeType.EndElement)
                          {
                              var dataItem = Activator.CreateInstance(listArgumentType); 
                              ParseCurrentNodeAndSetProperies(reader, dataItem);
                              list.Add(dataItem);
                          }


                    }
                    else
                    {
                        Type argumentType = elementAttribute.Type;
                        var data = Activator.CreateInstance(argumentType);
                        ParseCurrentNodeAndSetProperies(reader, data);
                        prop.SetValue(stub, data);
                    }

                    
                }
                else throw new NotImplementedException($"Такий елемент ({reader.Name}) у моделі {stub.GetType()} не знайдений");


            }

            // After its children, the reader is on this element's end tag, which is consumed here.
            // For an empty element such as <A x="1"/>, the reader is still on the element and Read
            // moves past it.
            if (reader.NodeType == XmlNodeType.EndElement)
                reader.ReadEndElement();
            else
                reader.Read();//END element or next element
        }



        public static void WriteXmlNodeFromProperies<T>(XmlWriter writer, T stub) where T: class
        {
            var properies = stub.GetType().GetProperties();

            foreach (var prop in properies)//всі поля прямо у класі
            {
                var xmlAttribute = prop.GetCustomAttribute<XmlAttributeAttribute>()?.AttributeName;

                if (xmlAttribute != null)
                {
                    // Null values write no attribute. Value types are boxed and are never null
                    // here.
                    var data = prop.GetValue(stub);
                    if (data != null)
                    {
                        if (prop.PropertyType == typeof(decimal))
                        {
                            var convertOption = prop.GetCustomAttribute<ConvertDataFormatInXmlAttributeAttribute>();
                            // For example, 12.34 with DecimalMultipliedByHundred is written as
                            // "1234".
                            writer.WriteAttributeString(xmlAttribute, ((decimal)data).ToStringXmlFormat(convertOption != null ? convertOption.InXmlFormat : DataFormatInXml.NoSpecialConvert));
                        }
                        else if (prop.PropertyType == typeof(DateTime))
                        {
                            var convertOption = prop.GetCustomAttribute<ConvertDataFormatInXmlAttributeAttribute>();
                            // LongDateTime writes 14 digits. Any other format writes the 8-digit
                            // yyyyMMdd form.
                            var convertedValue = convertOption.InXmlFormat == DataFormatInXml.LongDateTime
                                    ? ((DateTime)data).ToDateTimeStringXmlFormat()
                                    : ((DateTime)data).ToShortDateStringXmlFormat();
                            writer.WriteAttributeString(xmlAttribute, convertedValue);
                        }
                        else
                            writer.WriteAttributeString(xmlAttribute, data.ToString());
                    }

                }
            }

            // Child elements are produced only from generic (list) properties. Each named
            // XmlElementAttribute on such a property writes every list item as an element with
            // that name, filled recursively.
            var generics = properies.Where(prop => prop.PropertyType.IsGenericType);//окремо поля з List
            foreach (var prop in generics)
            {
                var genericAttribute = prop.GetCustomAttributes();
                foreach (XmlElementAttribute attribute in genericAttribute)
                {
                    var name = attribute.ElementName;
                    if (name != null)
                    {
                        var list = (IList)prop.GetValue(stub);
                        foreach (var dataItem in list)
                        {
                            writer.WriteStartElement(name);
                            WriteXmlNodeFromProperies(writer, dataItem);
                            writer.WriteEndElement();
                        }
                    }
                }
            }

        }
    }
}
