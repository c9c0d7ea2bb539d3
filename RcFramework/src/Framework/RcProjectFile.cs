using System;
using System.Xml;

namespace PelvaNia.Framework
{
    /// <summary>
    /// Reads the head of a project file (.rox): an XML document whose root element Project
    /// names, in its TaskKey attribute, the task that opens it. The rest belongs to that task.
    /// </summary>
    public static class RcProjectFile
    {
        public static ProjectFileInfo ProjectLoadFile(string fileName)
        {
            ProjectFileInfo info = new ProjectFileInfo();
            info.FileName = fileName;
            XmlElement root = ProjectFileInfo.LoadRoot(fileName);
            if (root != null && root.Name == "Project")
            {
                info.TaskKey = root.GetAttribute("TaskKey");
                info.Valid = info.TaskKey.Length > 0;
            }
            return info;
        }
    }

    /// <summary>
    /// What RcProjectFile read: the parameter of PluginCommands.FileOpenCommand.
    /// </summary>
    public class ProjectFileInfo
    {
        public string FileName { get; set; }
        public string TaskKey { get; set; }
        public bool Valid { get; set; }

        /// <summary>
        /// The root element of an XML file, or null when the file cannot be read as XML.
        /// </summary>
        internal static XmlElement LoadRoot(string fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                return doc.DocumentElement;
            }
            catch (Exception ex)
            {
                UTrace.TraceOut.Error(ex);
                return null;
            }
        }
    }

    /// <summary>
    /// A project file of the earlier product (.valletra): an XML document whose root element
    /// names, in its TaskGuid attribute, the task that now opens it. The parameter of
    /// PluginCommands.FileOpenLegacyCommand.
    /// </summary>
    public class LegacyProjectFileInfo
    {
        public LegacyProjectFileInfo(string fileName)
        {
            FileName = fileName;
            XmlElement root = ProjectFileInfo.LoadRoot(fileName);
            if (root != null)
            {
                NewTaskGuid = root.GetAttribute("TaskGuid");
                Valid = NewTaskGuid.Length > 0;
            }
        }

        public string FileName { get; private set; }
        public string NewTaskGuid { get; private set; }
        public bool Valid { get; private set; }
    }
}
