/*
 * Reads a cheque XML file through TryDeserializeString, which reports its messages to
 * Console.WriteLine. It prints each tax's code and sum, then serializes the model back with
 * XmlSerializer and prints the XML. It returns 2 when no file is given and 1 when the cheque can't
 * be read.
 */
using ChequeXmlModel.Extensions;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Example
{
    /// <summary>
    /// Reads a cheque XML file into the model, prints its taxes and writes the model back.
    /// </summary>
    public static class ChequeScenario
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: Example cheque <file.xml>");
                return 2;
            }

            if (!File.ReadAllText(args[0]).TryDeserializeString(out ChequeXmlModel.ChequeXmlModel cheque, Console.WriteLine))
            {
                Console.WriteLine("The cheque was not read.");
                return 1;
            }

            foreach (var tax in cheque.Total.E)
                Console.WriteLine($"tax {tax.Code}: {tax.Sum}");

            var serializer = new XmlSerializer(typeof(ChequeXmlModel.ChequeXmlModel));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, cheque);
                Console.WriteLine(writer);
            }
            return 0;
        }
    }
}
