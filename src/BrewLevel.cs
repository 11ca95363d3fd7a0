/*
 * Builds a dictionary of class entries at construction, read from BL1PLR.xml in the toolset
 * Validation folder and keyed by each class element's id attribute. If the file is absent the
 * dictionary stays empty, and module names are always empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Xml;

namespace Interrogator
{
    public class BrewLevel
    {        
        private Dictionary<string, ClassId> _classIdDictionary = new Dictionary<string, ClassId>();
        public Dictionary<string, ClassId> ClassIdDictionary
        {
            get { return _classIdDictionary; }
        }

        public BrewLevel()
        {
            LoadDataFromXML();
        }

        private void LoadDataFromXML()
        {
            string brewLevelPath = Utilities.ExpandEnvironmentVariables("%BREWMP_TOOLSET%\\bin\\Validation\\BL1PLR.xml");
            FileInfo fileInfo = new FileInfo(brewLevelPath);

            if (fileInfo.Exists)
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the parser from fetching external resources such as DTDs
                // while loading.
                doc.XmlResolver = null;
                doc.Load(fileInfo.FullName);

                XmlNodeList classesNodeList = doc.SelectNodes("/PLR/classes/class");

                foreach (XmlNode node in classesNodeList)
                {
                    // An element missing any of the four attributes makes the indexer return null,
                    // so reading Value throws.
                    string name = node.Attributes["name"].Value;
                    string family = node.Attributes["family"].Value;
                    string subfamily = node.Attributes["subfamily"].Value;
                    string value = node.Attributes["id"].Value;
                    string moduleName = "";
                    // The first element with a given id wins, and later duplicates are dropped
                    // silently.
                    if (!_classIdDictionary.ContainsKey(value))
                    {
                        _classIdDictionary.Add(value, new ClassId(name, value, family, subfamily, moduleName));
                    }
                }
            }
        }
    }
}
