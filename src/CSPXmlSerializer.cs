/*
 * Builds the XML file sent for one application from an extracted name-to-value dictionary and
 * saves it to the temp folder. MakeFile gathers machine and version details through
 * PespRequiredInfo and computes a checksum over them and the dictionary values. It then writes a
 * SelnevelICP root carrying that checksum, the details as child elements, and an Application
 * element holding ProgressDays and one element per dictionary entry. It returns the saved path, or
 * an empty string when the app name or the dictionary is empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CameraSurveyProgram
{
    class CSPXmlSerializer
    {
        public CSPXmlSerializer()
        {
        }

        /// <summary>
        /// Concatenates without separators: the required-info string, the literal "90" that is also
        /// written as ProgressDays, then every dictionary value in enumeration order. Keys are not
        /// included, so renaming an element leaves the checksum unchanged.
        /// </summary>
        private string GetDataString(PespRequiredInfo PespData, Dictionary<string, string> dictionary)
        {
            string dataStr = string.Empty;
            dataStr += PespData.GetDataString();
            dataStr += "90";

            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                dataStr += pair.Value;
            }

            return dataStr;
        }

        private string MakeCheckSum(string dataString)
        {
            byte[] uniDataArray = Encoding.UTF8.GetBytes(dataString);
            byte[] checkBytes;
            using (MD5CryptoServiceProvider md5Crypt = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                checkBytes = md5Crypt.ComputeHash(uniDataArray);
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte item in checkBytes)
            {
                sb.Append(item.ToString("x2"));
            }

            // Each digest byte becomes two lowercase hex digits, then the whole string is
            // uppercased with a fixed culture: 16 bytes give 32 characters, and a byte 0xAB
            // becomes "AB".
            return sb.ToString().ToUpper(new CultureInfo("en-US", false));
        }

        public string MakeFile(XmlTypeInfo xmlTypeInfo, Dictionary<string, string> dictionary, string country)
        {
            string ret = string.Empty;
            if (string.IsNullOrEmpty(xmlTypeInfo.AppNameBase))
            {
                return ret;
            }
            if (dictionary.Count < 1)
            {
                return ret;
            }

            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration xDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The document is still empty here, so root is null, and InsertBefore with a null
            // reference node appends the declaration as the first node.
            XmlElement root = xDoc.DocumentElement;
            xDoc.InsertBefore(xDec, root);

            PespRequiredInfo requiredInfo = new PespRequiredInfo(xmlTypeInfo.XmlVersion, country);
            string checkSum = MakeCheckSum(GetDataString(requiredInfo, dictionary));

            XmlElement selnevelIcp = xDoc.CreateElement("SelnevelICP");
            selnevelIcp.SetAttribute("SUM", checkSum);
            xDoc.AppendChild(selnevelIcp);

            // 追加の場合は Element,Attribute,Text
            XmlNode node = xDoc.CreateNode(XmlNodeType.Element, "Version", "");
            node.InnerText = requiredInfo.Version;
            selnevelIcp.AppendChild(node);

            node = xDoc.CreateNode(XmlNodeType.Element, "OSVersion", "");
            node.InnerText = requiredInfo.OSVersion;
            selnevelIcp.AppendChild(node);

            node = xDoc.CreateNode(XmlNodeType.Element, "Date", null);
            node.InnerText = requiredInfo.Date;
            selnevelIcp.AppendChild(node);

            node = xDoc.CreateNode(XmlNodeType.Element, "Locale", null);
            node.InnerText = requiredInfo.Locale;
            selnevelIcp.AppendChild(node);

            node = xDoc.CreateNode(XmlNodeType.Element, "ID", null);
            node.InnerText = requiredInfo.ID;
            selnevelIcp.AppendChild(node);

            XmlElement encrypted = xDoc.CreateElement("Encrypted");
            encrypted.SetAttribute("C", "N");
            selnevelIcp.AppendChild(encrypted);

            XmlElement application = xDoc.CreateElement("Application");
            application.SetAttribute("Name", xmlTypeInfo.AppNameBase);
            encrypted.AppendChild(application);

            // アプリ共通の内容を組む
            node = xDoc.CreateNode(XmlNodeType.Element, "ProgressDays", "");   // ProgressDays
            node.InnerText = "90";
            application.AppendChild(node);

            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                // Each dictionary key becomes an element name, so keys must be valid XML names or
                // CreateNode throws.
                node = xDoc.CreateNode(XmlNodeType.Element, pair.Key, "");
                node.InnerText = pair.Value;
                application.AppendChild(node);
            }

            string timestamp = CSPController.Datetime.ToString(CommonStrings.DATETIME_FILENAME, CSPController.CultureInfo);

            string fileAppNameBase = xmlTypeInfo.AppNameBase.Replace(" ", "");
            // Example: an AppNameBase of "My App" gives the file name MyApp followed by the
            // timestamp and .xml in the temp folder. An existing file with that path is
            // overwritten.
            ret = System.IO.Path.GetTempPath() + fileAppNameBase + timestamp + ".xml";

            // 空白文字などを無視しない
            xDoc.PreserveWhitespace = true;

            // 保存
            using (
                XmlTextWriter writer =
                new XmlTextWriter(ret, new UTF8Encoding(false))
                )
            {
                // Saved through a UTF-8 writer created without a byte order mark.
                xDoc.Save(writer);
            }

            return ret;

        }
    }
}
