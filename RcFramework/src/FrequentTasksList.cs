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
    /// &lt;FrequentTasks&gt;&lt;Task Key="..." FrequentTasksPriority="256" CategoryFeaturedTasksPriority="2" RunCount="5"/&gt;&lt;/FrequentTasks&gt;.
    /// A file name without a folder is looked up in the program's application data folder; a missing file gives an
    /// empty list.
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
            }
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);
                foreach (XmlElement node in doc.SelectNodes("/FrequentTasks/Task"))
                {
                    FrequentTask item = new FrequentTask();
                    item.Key = node.GetAttribute("Key");
                    item.FrequentTasksPrioritySet = node.HasAttribute("FrequentTasksPriority");
                    if (item.FrequentTasksPrioritySet)
                    {
                        item.FrequentTasksPriority = UInt32.Parse(node.GetAttribute("FrequentTasksPriority"), CultureInfo.InvariantCulture);
                    }
                    item.CategoryFeaturedTasksPrioritySet = node.HasAttribute("CategoryFeaturedTasksPriority");
                    if (item.CategoryFeaturedTasksPrioritySet)
                    {
                        item.CategoryFeaturedTasksPriority = Int32.Parse(node.GetAttribute("CategoryFeaturedTasksPriority"), CultureInfo.InvariantCulture);
                    }
                    item.RunCountSet = node.HasAttribute("RunCount");
                    if (item.RunCountSet)
                    {
                        item.RunCount = Int32.Parse(node.GetAttribute("RunCount"), CultureInfo.InvariantCulture);
                    }
                    _FrequentTasks.Add(item);
                }
            }
        }

        public List<FrequentTask> FrequentTasks
        {
            get { return _FrequentTasks; }
        }
    }
}
