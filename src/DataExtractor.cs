/*
 * Reads an application's survey XML file and collects selected child element texts into a
 * name-to-text dictionary. Initialize sets the target scope and the list of element names to
 * accept, and clears earlier results, so it must run before Extract. Extract requires a
 * CameraSurveyProgram root whose first child is AppInfo with non-empty Name and Version
 * attributes. It records Version in AppVersion and returns null when any of these checks fails.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CameraSurveyProgram
{
    public class DataExtractor
    {
        protected string targetElementName;
        /// <summary>
        /// Element names accepted regardless of scope; this must be non-null by the time Extract
        /// reaches a child whose scope does not match.
        /// </summary>
        protected string[] compatibleList;

        /// <summary>
        /// Results accumulate here across Extract calls until Initialize clears them; Extract
        /// returns this same instance.
        /// </summary>
        public Dictionary<string, string> Dictionary { get; set; }
        public string AppVersion { get; private set; }

        public DataExtractor() 
        {
            Dictionary = new Dictionary<string, string>();
        }

        public void Initialize(string ElementName, string[] list)
        {
            Dictionary.Clear();
            targetElementName = ElementName;
            compatibleList = list;
        }

        public Dictionary<string, string> Extract(string xmlPath)
        {
            if (string.IsNullOrEmpty(xmlPath))
            {
                return null;
            }

            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            xDoc.XmlResolver = null;
            xDoc.Load(xmlPath);
            XmlNode rootCsp;
            rootCsp = xDoc.DocumentElement;    //<CameraSurveyProgram>
            if (!rootCsp.Name.Equals("CameraSurveyProgram"))
            {
                return null;
            }

            if (!rootCsp.HasChildNodes)
            {
                return null;
            }

            XmlNode rootAppInfo;
            // Only the first child is examined, so a comment placed before AppInfo makes Extract
            // return null.
            rootAppInfo = rootCsp.FirstChild;

            if (!rootAppInfo.Name.Equals("AppInfo"))
            {
                return null;
            }

            string appName = string.Empty;
            AppVersion = string.Empty;

            foreach (XmlAttribute attr in rootAppInfo.Attributes)
            {
                if (attr.Name.Equals("Name"))
                {
                    appName = attr.Value;
                }
                if (attr.Name.Equals("Version"))
                {
                    AppVersion = attr.Value;
                }
            }
            if (string.IsNullOrEmpty(appName))
            {
                return null;
            }

            if (string.IsNullOrEmpty(AppVersion))
            {
                return null;
            }

            if (!rootAppInfo.HasChildNodes)
            {
                return null;
            }
            
            foreach (XmlNode childNode in rootAppInfo.ChildNodes)
            {
                string scope = string.Empty;
                // The scope comes from an element only when it has exactly one attribute, whatever
                // that attribute's name. Elements with zero or several attributes are matched only
                // through the compatible list. A comment or text node has no attributes at all.
                if (childNode.Attributes?.Count == 1)
                {
                    scope = childNode.Attributes[0].Value;
                }

                // ターゲットエレメント名と一致すれば処理
                if (string.Equals(scope, targetElementName))
                {
                    if (childNode.FirstChild != null)
                    {
                        // Dictionary.Add throws ArgumentException when two selected elements share
                        // a name. If the first child is an element rather than text, its Value is
                        // null and null is stored.
                        Dictionary.Add(
                            childNode.Name,
                            childNode.FirstChild.Value);
                    }
                }
                // ターゲットエレメント名と一致しない場合は、対象かどうかリストで確認して処理
                else
                {
                    foreach (string CompatibleElementName in compatibleList)
                    {
                        if (string.Equals(childNode.Name, CompatibleElementName))
                        {
                            if (childNode.FirstChild != null)
                            {
                                Dictionary.Add(
                                    childNode.Name,
                                    childNode.FirstChild.Value);
                            }
                            // Stops at the first matching name, so the element is taken once even
                            // when the list repeats it.
                            break;
                        }
                    }
                }
            }
            return Dictionary;
        }
    }
}
