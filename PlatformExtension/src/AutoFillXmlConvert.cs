/*
 * Scans an XML string for AutoFillDictEntry elements and returns one line per entry, holding its
 * entryId and entryType joined by the two static separators. Malformed XML ends the scan without
 * an error and keeps the entries already read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Browser;

namespace PlatformExtension
{
    public class AutoFillXmlConvert
    {
        public static string initialFormat = "\t\t\t\t";
        public static string secondaryFormat = "\n ";

        public static List<string> Convert(string xmlData)
        {
            List<string> entries = new List<string>();
            try
            {
                XmlReader reader = XmlReader.Create(new StringReader(xmlData));
                // MoveToContent stops on the document element, so the first Read moves past it,
                // and a root named AutoFillDictEntry is never collected.
                reader.MoveToContent();
                while (reader.Read() == true)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "AutoFillDictEntry")
                    {
                        StringBuilder sb = new StringBuilder();
                        string entryId = reader.GetAttribute("entryId");
                        string entryType = reader.GetAttribute("entryType");

                        // For entryId "a" and entryType "b", the line is "a\t\t\t\tb\n ".
                        sb.Append(entryId).Append(initialFormat).Append(entryType).Append(secondaryFormat);

                        entries.Add(sb.ToString());
                    }
                    // The end tag of the document element stops the scan, after every entry in it.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == 0)
                    {
                        break;
                    }
                }

                reader.Close();
            }
            catch (XmlException)
            {
            }
            return entries;
        }
    }
}
