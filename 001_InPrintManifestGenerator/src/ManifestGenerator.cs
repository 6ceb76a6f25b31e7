/*
 * Builds an XML manifest of install directories from values stored under one local-machine
 * registry key and saves it as directories.xml in the process's current directory. The constructor
 * does all the work. First getPaths fills the six path fields from the registry. Then
 * generateManifest reads those fields into text nodes, so the two calls must stay in that order.
 * getRegistryKey and getRegistryValue return null rather than throwing when the key or a value is
 * absent. The remaining helpers rewrite paths with a $(SharedDocuments) token, trim a trailing
 * backslash, or ask the shell for a special folder.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Xml;

namespace InPrintManifestGenerator
{
    /// <summary>
    /// Holds the paths as instance state between the registry read and the XML write. Each field
    /// starts as an empty string, but getPaths overwrites it with null when its value is missing.
    /// </summary>
    class ManifestGenerator
    {
        private string m_CommonCommunicateFolder = "";
        private string m_ProgramFiles = "";
        private string m_WidResources = "";
        private string m_AlveniaPictures = "";
        private string m_WordlistImagesMyPics1 = "";
        private string m_WordlistImagesMyPics2 = "";

        /// <summary>
        /// Creating an instance writes the file. Exceptions from the registry read or the file save
        /// propagate to the caller.
        /// </summary>
        public ManifestGenerator()
        {
            getPaths();
            generateManifest();
        }

        private void generateManifest()
        {
            //create the document
            XmlDocument doc = new XmlDocument();
            // The single document element; every other element hangs below it.
            XmlElement root = doc.CreateElement("manifest");
            doc.AppendChild(root);

            //create the element, append it to it's parent, create a text node and append it
            XmlElement locale = doc.CreateElement("locale");
            XmlText localeVal = doc.CreateTextNode("Portuguese");
            root.AppendChild(locale);
            locale.AppendChild(localeVal);

            //add the directories element and its sub elements
            XmlElement directories = doc.CreateElement("directories");
            XmlElement inPrint2 = doc.CreateElement("InPrint2");
            XmlElement environments = doc.CreateElement("Environments");
            XmlElement sharedDocuments = doc.CreateElement("SharedDocuments");
            XmlElement legacyCommunicateFiles = doc.CreateElement("LegacyCommunicateFiles");
            XmlElement legacyAlveniaMyPics1 = doc.CreateElement("LegacyAlveniaMyPics1");
            XmlElement legacyAlveniaMyPics2 = doc.CreateElement("LegacyAlveniaMyPics2");
            XmlElement programFiles = doc.CreateElement("ProgramFiles");
            XmlElement programFilesRoot = doc.CreateElement("ProgramFilesRoot");
            XmlElement alveniaPictures = doc.CreateElement("AlveniaPictures");
            XmlElement widResources = doc.CreateElement("WidResources");
            XmlElement programLocale = doc.CreateElement("ProgramLocale");
            XmlElement commonProgramFiles = doc.CreateElement("CommonProgramFiles");
            XmlElement langDatabases = doc.CreateElement("LangDatabases");
            // Append order sets the element order in the saved file. InPrint2, ProgramLocale,
            // LangDatabases and CommonProgramFiles come before the legacy and program entries.
            // Environments and SharedDocuments nest inside InPrint2 rather than sitting directly
            // under directories.
            root.AppendChild(directories);
            directories.AppendChild(inPrint2);
            directories.AppendChild(programLocale);
            directories.AppendChild(langDatabases);
            directories.AppendChild(commonProgramFiles);
            inPrint2.AppendChild(environments);
            inPrint2.AppendChild(sharedDocuments);
            directories.AppendChild(legacyCommunicateFiles);
            directories.AppendChild(legacyAlveniaMyPics1);
            directories.AppendChild(legacyAlveniaMyPics2);
            directories.AppendChild(programFiles);
            directories.AppendChild(programFilesRoot);
            directories.AppendChild(alveniaPictures);
            directories.AppendChild(widResources);

            //create the text nodes and append them to their respective elements
            XmlText environmentsVal = doc.CreateTextNode(m_CommonCommunicateFolder + "Textos InVento");
            environments.AppendChild(environmentsVal);
            // SharedDocuments and LegacyCommunicateFiles carry the same folder value as the prefix
            // used above.
            XmlText sharedDocumentsVal = doc.CreateTextNode(m_CommonCommunicateFolder);
            sharedDocuments.AppendChild(sharedDocumentsVal);
            XmlText lcFilesVal = doc.CreateTextNode(m_CommonCommunicateFolder);
            legacyCommunicateFiles.AppendChild(lcFilesVal);
            XmlText legacyAlveniaMyPics1Val = doc.CreateTextNode(m_WordlistImagesMyPics1);
            legacyAlveniaMyPics1.AppendChild(legacyAlveniaMyPics1Val);
            XmlText legacyAlveniaMyPics2Val = doc.CreateTextNode(m_WordlistImagesMyPics2);
            legacyAlveniaMyPics2.AppendChild(legacyAlveniaMyPics2Val);
            XmlText pfilesVal = doc.CreateTextNode(m_ProgramFiles);
            programFiles.AppendChild(pfilesVal);
            // Unlike the other entries this is a fixed token, not a registry value, and is written
            // literally with a forward slash.
            XmlText pfilesrootVal = doc.CreateTextNode("$(ProgramFiles)/");
            programFilesRoot.AppendChild(pfilesrootVal);
            XmlText alveniaPicturesVal = doc.CreateTextNode(m_AlveniaPictures);
            alveniaPictures.AppendChild(alveniaPicturesVal);
            XmlText widResourcesVal = doc.CreateTextNode(m_WidResources);
            widResources.AppendChild(widResourcesVal);
            // If InPrintProgramFolder is C:\Program Files\InPrint, this yields C:\Program
            // Files\InPrint\Language Databases\Interface Translations. ProgramFiles and
            // CommonProgramFiles both receive the bare folder.
            XmlText programLocaleVal = doc.CreateTextNode(m_ProgramFiles + @"\Language Databases\Interface Translations");
            programLocale.AppendChild(programLocaleVal);
            XmlText commonProgramFilesVal = doc.CreateTextNode(m_ProgramFiles);
            commonProgramFiles.AppendChild(commonProgramFilesVal);
            XmlText langDatabasesVal = doc.CreateTextNode(m_ProgramFiles + @"\Language Databases");
            langDatabases.AppendChild(langDatabasesVal);

            //add the modules element and its sub element
            XmlElement modules = doc.CreateElement("modules");
            root.AppendChild(modules);
            XmlElement inPrintModule = doc.CreateElement("InPrint2");
            // The module version is a fixed attribute value, not read from the registry.
            inPrintModule.SetAttribute("version", "2.80.770");
            modules.AppendChild(inPrintModule);

            //save the document
            doc.Save("directories.xml");
        }

        private void getPaths()
        {
            // Opens the key read-only under HKEY_LOCAL_MACHINE through the default local argument.
            // If the key does not exist, baseKey is null and every field below becomes null.
            RegistryKey baseKey = getRegistryKey(@"Software\Alvenia\Communicate_pt\In Print\Paths\Directories");
            m_CommonCommunicateFolder = getRegistryValue(baseKey, "CommonCommunicateFolder");
            m_ProgramFiles = getRegistryValue(baseKey, "InPrintProgramFolder");
            m_WidResources = getRegistryValue(baseKey, "WidResources");
            m_AlveniaPictures = getRegistryValue(baseKey, "AlveniaPictures");
            // ResDir3 and ResDir4 feed the two LegacyAlveniaMyPics entries in the manifest.
            m_WordlistImagesMyPics1 = getRegistryValue(baseKey, "ResDir3");
            m_WordlistImagesMyPics2 = getRegistryValue(baseKey, "ResDir4");
            // The key is closed only after all six reads, and only when it was actually opened.
            if (baseKey != null)
                baseKey.Close();
        }

        /// <summary>
        /// Passes each field through updateWithKnownPaths, turning nulls into empty strings and
        /// shared-documents prefixes into a token. It has values to rewrite only after getPaths has
        /// run.
        /// </summary>
        private void checkForKnownPaths()
        {
            m_CommonCommunicateFolder = updateWithKnownPaths(m_CommonCommunicateFolder);
            m_ProgramFiles = updateWithKnownPaths(m_ProgramFiles);
            m_WidResources = updateWithKnownPaths(m_WidResources);
            m_AlveniaPictures = updateWithKnownPaths(m_AlveniaPictures);
            m_WordlistImagesMyPics1 = updateWithKnownPaths(m_WordlistImagesMyPics1);
            m_WordlistImagesMyPics2 = updateWithKnownPaths(m_WordlistImagesMyPics2);
        }

        /// <summary>
        /// Returns an empty string for null. Otherwise it replaces every case-sensitive occurrence
        /// of the machine's Common Documents shell-folder value with $(SharedDocuments) and drops
        /// one trailing backslash. Example: with Common Documents set to C:\Users\Public\Documents,
        /// the input C:\Users\Public\Documents\Communicate\ becomes $(SharedDocuments)\Communicate.
        /// </summary>
        private string updateWithKnownPaths(string path)
        {
            if (path == null)
                return "";

            RegistryKey baseKey = GetKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders");
            string sharedDocuments = baseKey.GetValue("Common Documents").ToString();
            if (path.Contains(sharedDocuments))
            {
                path = path.Replace(sharedDocuments, "$(SharedDocuments)");
            }

            //remove the last slash, if it has one
            if (path[path.Length - 1] == '\\')
                return path.Substring(0, path.Length - 1);
            else
                return path;
        }

        /// <summary>
        /// Opens a local-machine key without write access; a missing key gives null.
        /// </summary>
        RegistryKey GetKey(string pathToKey)
        {
            return Registry.LocalMachine.OpenSubKey(pathToKey, false);
        }

        [DllImport("shell32.dll")]
        static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] StringBuilder pszPath);

        /// <summary>
        /// Passes no window handle, no token and flags of 0, then returns whatever text the shell
        /// wrote into the buffer.
        /// </summary>
        public static string SpecialFolder(int CSIDL)
        {
            // SHGetFolderPath writes up to MAX_PATH (260) characters.
            StringBuilder sPath = new StringBuilder(260);
            SHGetFolderPath(IntPtr.Zero, CSIDL, IntPtr.Zero, 0, sPath);
            return sPath.ToString();
        }

        /// <summary>
        /// local selects HKEY_LOCAL_MACHINE (the default) or HKEY_CURRENT_USER. Both are opened
        /// without write access, and a missing key gives null.
        /// </summary>
        private RegistryKey getRegistryKey(string path, bool local = true)
        {
            RegistryKey baseKey = null;
            if (local)
            {
                baseKey = Registry.LocalMachine.OpenSubKey(path, false);
            }
            else
            {
                baseKey = Registry.CurrentUser.OpenSubKey(path, false);
            }
            return baseKey;
        }

        /// <summary>
        /// A null key and a missing value both give null rather than an exception. Any stored type
        /// is turned into text with ToString, so a DWORD becomes its decimal digits.
        /// </summary>
        private string getRegistryValue(RegistryKey k, string name)
        {
            string result = null;
            if (k != null)
            {
                object value = k.GetValue(name);
                if (value != null)
                    result = value.ToString();
            }
            return result;
        }
    }
}
