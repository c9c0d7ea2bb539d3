using System;
using System.Collections.Generic;

namespace Valletra.PluginFramework
{
    /// <summary>
    /// A file extension (with or without its dot) that a task opens; the higher Priority wins.
    /// </summary>
    public class FileAssociation
    {
        public FileAssociation()
        {
        }

        public FileAssociation(String extension, String taskKey, uint priority)
        {
            Extension = extension;
            TaskKey = taskKey;
            Priority = priority;
        }

        public String Extension { get; set; }
        public String TaskKey { get; set; }
        public uint Priority { get; set; }
    }

    /// <summary>
    /// One association per extension (compared without the dot, case-insensitive).
    /// </summary>
    public class FileAssociations : List<FileAssociation>
    {
        /// <summary>
        /// Adds the association, replacing one of lower priority for the same extension.
        /// Returns false (and adds nothing) when the extension already has one of equal or higher priority.
        /// </summary>
        public new Boolean Add(FileAssociation item)
        {
            FileAssociation found = GetItem(item.Extension);
            if (found != null)
            {
                if (found.Priority >= item.Priority)
                {
                    return false;
                }
                Remove(found);
            }
            base.Add(item);
            return true;
        }

        public FileAssociation GetItem(String extension)
        {
            String ext = (extension ?? String.Empty).TrimStart('.');
            return Find(delegate(FileAssociation item) { return String.Compare((item.Extension ?? String.Empty).TrimStart('.'), ext, true) == 0; });
        }
    }
}
