/*
 * Keeps lists of font file strings in an XML file, by default config.xml in an application folder
 * under the user's local application data. No document is held between calls: each one loads the
 * file afresh, and Add and Remove save it at once. ActiveFont and DeactivatedFont are the element
 * names ReadConfiguration collects; Add and Remove accept any element name.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace MelriVanLibrary
{
    public class CFXMLConfig
    {
        string configFile;

        /// <summary>
        /// Creates the folder so a later Save can write the file; the other constructor uses its
        /// path unchanged and creates nothing.
        /// </summary>
        public CFXMLConfig()
        {
            configFile = System.Environment.GetFolderPath(
                System.Environment.SpecialFolder.LocalApplicationData) +
                @"\LanriLio\config.xml";
            Directory.CreateDirectory(Path.GetDirectoryName(configFile));
        }

        public CFXMLConfig(string file)
        {
            configFile = file;
        }

        public struct CFCONFIG
        {
            public List<string> activefonts;
            public List<string> deactivatedfonts;
        }

        /// <summary>
        /// A missing file gives two empty lists, never null ones. Matching elements are collected
        /// at any depth of the document.
        /// </summary>
        public CFCONFIG ReadConfiguration()
        {
            CFCONFIG retConfig = new CFCONFIG();
            retConfig.activefonts = new List<string>();
            retConfig.deactivatedfonts = new List<string>();
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched while
            // loading.
            doc.XmlResolver = null;

            if (!File.Exists(configFile))
            {
                return retConfig;
            }
            doc.Load(configFile);

            XmlNodeList xnList = doc.GetElementsByTagName("ActiveFont");
            for (int i = 0; i < xnList.Count; i++)
            {
                retConfig.activefonts.Add(xnList[i].InnerText);
            }
            xnList = doc.GetElementsByTagName("DeactivatedFont");
            for (int i = 0; i < xnList.Count; i++)
            {
                retConfig.deactivatedfonts.Add(xnList[i].InnerText);
            }
            return retConfig;
        }

        /// <summary>
        /// Creates a new root element when the file is missing. Values are compared
        /// case-insensitively, so "D:\A.ttf" and "d:\a.TTF" count as one; a duplicate returns
        /// without saving. New elements go directly under the root.
        /// </summary>
        public void Add(string NodeName, string font)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            
            if (!File.Exists(configFile))
            {
                XmlElement ele = doc.CreateElement("", "LanriLio", "");
                doc.AppendChild(ele);
            }
            else
            {
                doc.Load(configFile);
            }


            XmlNodeList xnList = doc.GetElementsByTagName(NodeName);
            for (int i = 0; i < xnList.Count; i++)
            {
                if (xnList[i].InnerText.ToLower().Equals(font.ToLower()))
                {
                    return;
                }
            }

            XmlElement newNode = doc.CreateElement(NodeName);
            newNode.InnerText = font;
            doc.DocumentElement.AppendChild(newNode);
            doc.Save(configFile);
        }

        /// <summary>
        /// Only the first case-insensitive match is removed, and the file is saved even when
        /// nothing matched. RemoveChild on the root works for elements Add placed directly under
        /// it.
        /// </summary>
        public void Remove(string NodeName, string font)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            if (!File.Exists(configFile))
            {
                return;
            }
            doc.Load(configFile);



            XmlNodeList xnList = doc.GetElementsByTagName(NodeName);
            for (int i = 0; i < xnList.Count; i++)
            {
                if (xnList[i].InnerText.ToLower().Equals(font.ToLower()))
                {
                    doc.DocumentElement.RemoveChild(xnList[i]);
                    break;
                }
            }
            doc.Save(configFile);
        }
    }
}
