/*
 * Loads UI strings for one user language from an XML file into a dictionary when the object is
 * constructed. The file name is built from the language key, with de-de as the fallback, and the
 * constructor throws if neither file exists. Each element carrying a text attribute adds one entry
 * that maps the attribute to the element's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using NorreVio.Controller;

namespace NorreVio.Classes
{
    public class Localization
    {
        #region private members

        private Dictionary<string, string> _localizationRessourceList;
        #endregion

        #region constructors

        public Localization(string crmUserLanguageKey)
        {
            GetLocalizationsFromxmlFile(crmUserLanguageKey);

        }
        #endregion

        public Dictionary<string, string> LocalizationRexourceList
        {
            get { return _localizationRessourceList; }

        }        

        #region private methods

        private void SetLocalizationsList(Dictionary<string, string> localizationList)
        {
            _localizationRessourceList = localizationList;
        }
        private void GetLocalizationsFromxmlFile(string userLanguageId)
        {
            SetLocalizationsList(new Dictionary<string,string>());

            // For the key "en-us" this looks for ClientLanguageFile-en-us.xml in the connection's
            // language folder.
            string languageFile = Path.Combine(UIController.Instance.ManagedConnection.LanguageFileLocation, "ClientLanguageFile-" + userLanguageId + ".xml");
            if (File.Exists(languageFile))
            {
                ReadLocalizationFile(languageFile);
                return;
            }

            UIController.Instance.DebugMsgForce("Error: Language file not found  '" + languageFile + "'");
            UIController.Instance.DebugMsgForce("Switch to default user language code  'de-de'");

            //try the default language file
            languageFile = Path.Combine(UIController.Instance.ManagedConnection.LanguageFileLocation, "ClientLanguageFile-de-de.xml");
            if (File.Exists(languageFile))
            {
                ReadLocalizationFile(languageFile);
                return;
            }

            // The message names the de-de path, since that is the last file tried.
            throw new Exception("File not found  '" + languageFile + "'");

        }

        /// <summary>
        /// reads the localization file and save all entries in a Dictionary
        /// </summary>
        /// <param name="localizationFile"> full file name (path + file)</param>
        private void ReadLocalizationFile(string localizationFile)
        {
            // Descendants covers elements at any depth, and e.Value is the concatenated text of
            // the element and all its children.
            var childArray = XDocument.Load(localizationFile).Root.Descendants();
            // Starts a fresh dictionary, so a second read replaces the earlier entries rather than
            // merging with them.
            SetLocalizationsList(new Dictionary<string, string>());
            foreach (var e in childArray)
            {
                if (e.Attribute("text") == null)
                {
                    continue;
                }
                
                // Duplicate keys keep their first occurrence; keys are compared case-sensitively
                // by the default dictionary comparer.
                if (LocalizationRexourceList.ContainsKey(e.Attribute("text").Value))
                {
                    continue;
                }
                
                LocalizationRexourceList.Add(e.Attribute("text").Value, e.Value);
            }
        }
        #endregion
    }
}
