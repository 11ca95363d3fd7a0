/*
 * Loads class entries from one of two XML sources, chosen by the constructor. The parameterless
 * one reads AllBMPIDs.xml from the toolset bin folder, and the versioned one reads a platform's
 * BMPIds.xml. Both loaders fill the same three structures: the exposed first-wins dictionary, a
 * per-value list holding every entry, and a list of values that occurred more than once. A missing
 * file leaves all three empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Xml;

namespace Interrogator
{
    public class ClassIdDataBase
    {        
        private Dictionary<string, ClassId> _classIdDictionary = new Dictionary<string, ClassId>();
        public Dictionary<string, ClassId> ClassIdDictionary
        {
            get { return _classIdDictionary; }
        }

        /// <summary>
        /// Holds every entry seen for a value, in file order; its first element is the one stored
        /// in _classIdDictionary.
        /// </summary>
        Dictionary<string, List<ClassId>> _classIdSuperDictionary = new Dictionary<string, List<ClassId>>();

        /// <summary>
        /// Holds each repeated value once. It is appended when the second entry arrives (list count
        /// 1), and a third or later entry finds a count of 2 or more and adds nothing.
        /// </summary>
        List<string> _duplicateClassIds = new List<string>();

        /// <summary>
        /// Set only by the versioned constructor; it stays null after the parameterless one.
        /// </summary>
        public string PlatformVersion { get; set; }

        public ClassIdDataBase()
        {
            LoadClassIdDatabaseXML();
        }

        public ClassIdDataBase(string platformVersion)
        {
            PlatformVersion = platformVersion;
            LoadPlatformBMPIdsXML(platformVersion);
        }

        private void LoadClassIdDatabaseXML()
        {
            // Format has no placeholders here, so the string passes through unchanged.
            string brewLevelPath = String.Format("%BREWMP_TOOLSET%\\bin\\AllBMPIDs.xml");
            string path = Utilities.ExpandEnvironmentVariables(brewLevelPath);
            FileInfo fileInfo = new FileInfo(path);

            if (fileInfo.Exists)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fileInfo.FullName);

                XmlNodeList classesNodeList = doc.SelectNodes("/BMPIDs/classes/class");

                foreach (XmlNode node in classesNodeList)
                {
                    // In this file the class name comes from the id attribute and the key from the
                    // value attribute, unlike BL1PLR.xml.
                    string name = node.Attributes["id"].Value;
                    string family = node.Attributes["family"].Value;
                    string subfamily = node.Attributes["subfamily"].Value;
                    string value = node.Attributes["value"].Value;
                    string moduleName = "";
                    var classId = new ClassId(name, value, family, subfamily, moduleName);
                  
                    // The first entry per value is kept for lookup; later ones only reach the
                    // per-value list.
                    if (!_classIdDictionary.ContainsKey(value))
                    {
                        _classIdDictionary.Add(value, classId);
                    }
                    if (!_classIdSuperDictionary.ContainsKey(value))
                    {
                        List<ClassId> classIdList = new List<ClassId>();
                        classIdList.Add(classId);
                        _classIdSuperDictionary.Add(value, classIdList);
                    }
                    else
                    {
                        List<ClassId> classIdList = _classIdSuperDictionary[value];
                        // Trace: the second entry for a value sees count 1 and marks the value as
                        // a duplicate, then the list grows to 2.
                        if (classIdList.Count == 1)
                        {
                            _duplicateClassIds.Add(value);
                        }
                        classIdList.Add(classId);
                    }
                }
            }
        }

        private void LoadPlatformBMPIdsXML(string platformVersion)
        {
            string platformBMPIdsLocation = String.Format("%BREWMP_PLATFORMS_ALL%\\{0}\\documentation\\BMPIds.xml", platformVersion);
            string path = Utilities.ExpandEnvironmentVariables(platformBMPIdsLocation);
            FileInfo fileInfo = new FileInfo(path);

            // Fallback: for version "X" the folder "X" is tried first, then "X Pro". If neither
            // exists, nothing is loaded.
            if (!fileInfo.Exists)
            {
                platformBMPIdsLocation = String.Format("%BREWMP_PLATFORMS_ALL%\\{0} Pro\\documentation\\BMPIds.xml", platformVersion);
                path = Utilities.ExpandEnvironmentVariables(platformBMPIdsLocation);
                fileInfo = new FileInfo(path);
            }

            if (fileInfo.Exists)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fileInfo.FullName);

                XmlNodeList BMPIdsNodeList = doc.SelectNodes("/BMPINFO/BrewHeaderDataList/BMPId");

                foreach (XmlNode node in BMPIdsNodeList)
                {
                    string name = node.Attributes["name"].Value;   // aka: id
                    // Only entries whose name contains AEECLSID are kept; all other BMPId elements
                    // are skipped.
                    if (name.Contains("AEECLSID"))
                    {
                        string family = node.Attributes["family"].Value;
                        string subfamily = node.Attributes["subfamily"].Value;
                        string value = node.Attributes["value"].Value;
                        string moduleName = "";
                        // Empty family or subfamily values become Unknown here, while the
                        // AllBMPIDs loader keeps them empty.
                        if (String.IsNullOrEmpty(family))
                        {
                            family = "Unknown";
                        }
                        if (String.IsNullOrEmpty(subfamily))
                        {
                            subfamily = "Unknown";
                        }
                        var classId = new ClassId(name, value, family, subfamily, moduleName);

                        // Uses the same first-wins and duplicate bookkeeping as
                        // LoadClassIdDatabaseXML.
                        if (!_classIdDictionary.ContainsKey(value))
                        {
                            _classIdDictionary.Add(value, classId);
                        }
                        if (!_classIdSuperDictionary.ContainsKey(value))
                        {
                            List<ClassId> classIdList = new List<ClassId>();
                            classIdList.Add(classId);
                            _classIdSuperDictionary.Add(value, classIdList);
                        }
                        else
                        {
                            List<ClassId> classIdList = _classIdSuperDictionary[value];
                            if (classIdList.Count == 1)
                            {
                                _duplicateClassIds.Add(value);
                            }
                            classIdList.Add(classId);
                        }
                    }
                }
            }
        }
    }
}
