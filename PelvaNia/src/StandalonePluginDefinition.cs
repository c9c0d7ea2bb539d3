using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Xml;
using Valletra.PluginFramework;

using UTrace;

namespace PelvaNia
{
    /// <summary>
    /// Definition of a plugin for a single task, loaded from a definition file.
    /// </summary>
    public struct StandalonePluginDefinition 
    {
        /// <summary>
        /// default(StandalonePluginDefinition) holds null strings and a null list. IsValid is false
        /// for it, and Dependencies throws.
        /// </summary>
        private readonly string _DefinitionFile;
        /// <summary>
        /// Constructor that loads a definition from a file.
        /// </summary>
        /// <param name="file">The path to the def file relative to installation directory.</param>
        public StandalonePluginDefinition( string file )
        {
            // Every field is set before validation, as a struct constructor must assign them all.
            // A file that fails validation yields empty strings, false and an empty list.
            _DefinitionFile = file;
            _Assembly = string.Empty;
            _TaskKey = string.Empty;
            _ShowMenu = false;
            _Dependencies = new ArrayList();

            // file must not be null; Path.Combine throws on null before the check below runs.
            string Plugin = Path.Combine( PluginMgr.Current.PluginDirectory, file );
            //
            // some basic validation
            if (!string.IsNullOrEmpty(file) && File.Exists( Plugin ) && Path.GetExtension( Plugin ).ToLower() == ".xml" )
            {
                // Comments, processing instructions and whitespace are dropped, so HasChildNodes
                // sees only real content.
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.IgnoreComments = true;
                readerSettings.IgnoreProcessingInstructions = true;
                readerSettings.IgnoreWhitespace = true;

                XmlReader reader = null;
                try
                {
                    reader = XmlReader.Create( Plugin, readerSettings );
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load( reader );

                    XmlElement element = xDoc.SelectSingleNode( "/Plugin" ) as XmlElement;
                    // The root must be a Plugin element with at least one child; otherwise every
                    // field keeps its default.
                    if (element != null && element.HasChildNodes )
                    {
                        // Each lookup takes the first match. A missing element leaves that field
                        // at its default.
                        XmlElement asmchild = element.SelectSingleNode( "/Plugin/Assembly" ) as XmlElement;
                        if (asmchild != null)
                            _Assembly = asmchild.InnerText;

                        XmlElement keychild = element.SelectSingleNode( "/Plugin/TaskGUID" ) as XmlElement;
                        if (keychild != null)
                            _TaskKey = keychild.InnerText;

                        XmlElement menuchild = element.SelectSingleNode( "/Plugin/ShowMenu" ) as XmlElement;
                        // Accepts "true" or "false" in any letter case. Other text throws
                        // FormatException, which is caught below and makes the definition invalid.
                        if (menuchild != null)
                            _ShowMenu = Convert.ToBoolean( menuchild.InnerText );

                        XmlElement depchild = element.SelectSingleNode( "/Plugin/DependencyList" ) as XmlElement;
                        if (depchild != null)
                        {
                            // This absolute path takes Assembly entries under every DependencyList
                            // element, not only the first one found above.
                            XmlNodeList deplist = depchild.SelectNodes( "/Plugin/DependencyList/Assembly" );
                            foreach (XmlElement depnode in deplist)
                                _Dependencies.Add( depnode.InnerText );
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any read or parse error the definition is not valid, so startup falls
                    // back to the full plugin scan.
                    TraceOut.Error( ex );
                    _Assembly = string.Empty;
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }
        }

        /// <summary>
        /// File name of the definition file. This is the relative path in the Plugins folder.
        /// </summary>
        public string DefinitionFile
        {
            get { return _DefinitionFile; }
        }

        private readonly string _Assembly;
        /// <summary>
        /// File name of the plugin assembly. This is the relative path in the Plugins folder.
        /// </summary>
        public string Assembly
        {
            get { return _Assembly; }
        }

        private readonly string _TaskKey;
        /// <summary>
        /// String of the task key taken from the definition file. This is the Guid string.
        /// </summary>
        public string TaskKey
        {
            get { return _TaskKey; }
        }

        private readonly bool _ShowMenu;
        /// <summary>
        /// Flag to indicate if the menu should be shown.
        /// </summary>
        public bool ShowMenu
        {
            get { return _ShowMenu; }
        }

        /// <summary>
        /// Validation flag. If this is false then you should not have constructed it.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Checks the assembly file on every call, so the result can change while the
                // program runs.
                bool valid = false;
                if (!string.IsNullOrEmpty(Assembly) && !string.IsNullOrEmpty(TaskKey) 
                    && File.Exists(Path.Combine(PluginMgr.Current.PluginDirectory, Assembly)))
                    valid = true;
                return valid;
            }
        }

        private readonly ArrayList _Dependencies;
        /// <summary>
        /// Returns list of strings specifiing the file names of the dependencies defined in the definition file.
        /// </summary>
        public ArrayList Dependencies
        {
            // Returns a shallow copy, so callers cannot change the stored list.
            get { return _Dependencies.Clone() as ArrayList; }
        }
    }
}
