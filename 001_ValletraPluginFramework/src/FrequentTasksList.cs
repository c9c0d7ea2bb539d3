using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Valletra.PluginFramework
{
    /// <summary>
    /// A task's entry in the frequent tasks file; each value counts only when its attribute is given (…Set).
    /// </summary>
    public class FrequentTask
    {
        public String Key { get; set; }
        public Boolean FrequentTasksPrioritySet { get; set; }
        public uint FrequentTasksPriority { get; set; }
        public Boolean CategoryFeaturedTasksPrioritySet { get; set; }
        public int CategoryFeaturedTasksPriority { get; set; }
        public Boolean RunCountSet { get; set; }
        public int RunCount { get; set; }
    }

    /// <summary>
    /// Reads a frequent tasks file, which overrides the priorities (and run counts) the plugins declare:
    /// &lt;FrequentTasks&gt;&lt;Task Key="..." FrequentTasksPriority="0x100" CategoryFeaturedTasksPriority="2" RunCount="5"/&gt;&lt;/FrequentTasks&gt;.
    /// Numbers are decimal or 0x-prefixed hexadecimal. A file name without a folder is looked up in the program's
    /// application data folder, then in the application folder; a missing file gives an empty list.
    /// </summary>
    public class FrequentTasksList
    {
        private List<FrequentTask> _FrequentTasks = new List<FrequentTask>();

        public FrequentTasksList(String fileName)
        {
            String filePath = fileName;
            if (!Path.IsPathRooted(fileName))
            {
                filePath = Path.Combine(PluginInformation.RCFolderPathInAppData, fileName);
                if (!File.Exists(filePath))
                {
                    filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                }
            }
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filePath);
                foreach (XmlElement node in doc.SelectNodes("/FrequentTasks/Task"))
                {
                    FrequentTask item = new FrequentTask();
                    item.Key = node.GetAttribute("Key");
                    item.FrequentTasksPrioritySet = node.HasAttribute("FrequentTasksPriority");
                    if (item.FrequentTasksPrioritySet)
                    {
                        item.FrequentTasksPriority = (uint)ParseNumber(node.GetAttribute("FrequentTasksPriority"));
                    }
                    item.CategoryFeaturedTasksPrioritySet = node.HasAttribute("CategoryFeaturedTasksPriority");
                    if (item.CategoryFeaturedTasksPrioritySet)
                    {
                        item.CategoryFeaturedTasksPriority = (int)ParseNumber(node.GetAttribute("CategoryFeaturedTasksPriority"));
                    }
                    item.RunCountSet = node.HasAttribute("RunCount");
                    if (item.RunCountSet)
                    {
                        item.RunCount = (int)ParseNumber(node.GetAttribute("RunCount"));
                    }
                    _FrequentTasks.Add(item);
                }
            }
        }

        public List<FrequentTask> FrequentTasks
        {
            get { return _FrequentTasks; }
        }

        private static long ParseNumber(String text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Int64.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return Int64.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
