using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Valletra.PluginFramework
{
    /// <summary>
    /// Where a category is shown: on the category shelf, or not at all.
    /// </summary>
    public enum DisplayLocation
    {
        None,
        CategoryShelf
    }

    /// <summary>
    /// A category of tasks, declared in XAML as an item of PluginMgr.CategoryList. A task names its category by
    /// CategoryKey and one of the category's SubCategories by SubCategoryKey; PluginMgr.AddPlugin skips a task
    /// (other than a guide page task) whose sub-category is not found.
    /// </summary>
    public class Category : INotifyPropertyChanged
    {
        public Category()
        {
            _SubCategories = new Categories();
            _DisplayLocation = DisplayLocation.CategoryShelf;
        }

        public String Key { get; set; }
        public String DisplayName { get; set; }
        public object WatermarkIcon { get; set; }

        /// <summary>
        /// The guide page task of the category (the one with the highest priority, see PluginMgr.AddPlugin).
        /// </summary>
        public GuidePageTask GuidePageTask { get; set; }

        private DisplayLocation _DisplayLocation;
        public DisplayLocation DisplayLocation
        {
            get { return _DisplayLocation; }
            set
            {
                _DisplayLocation = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayLocation"));
                }
            }
        }

        private Categories _SubCategories;
        public Categories SubCategories
        {
            get { return _SubCategories; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            return Key;
        }
    }

    /// <summary>
    /// Category list; the string indexer returns the category with that key (case-insensitive), or null.
    /// </summary>
    public class Categories : ObservableCollection<Category>
    {
        public Category this[String key]
        {
            get
            {
                foreach (Category category in this)
                {
                    if (String.Compare(category.Key, key, true) == 0)
                    {
                        return category;
                    }
                }
                return null;
            }
        }
    }
}
