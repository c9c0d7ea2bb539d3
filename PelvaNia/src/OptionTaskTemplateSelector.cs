/*
 * Chooses CategoryTemplate for the first option of each run of tasks sharing a CategoryKey and
 * ItemTemplate for the rest, so a category heading appears once per group. Each item is compared
 * with the one just before it in the shared grouped view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Valletra.PluginFramework;

namespace PelvaNia
{
    public class OptionTaskTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _CategoryTemplate;
        private DataTemplate _ItemTemplate;

        public DataTemplate CategoryTemplate
        {
            get { return _CategoryTemplate; }
            set { _CategoryTemplate = value; }    
        }

        public DataTemplate ItemTemplate
        {
            get { return _ItemTemplate; }
            set { _ItemTemplate = value; }    
        }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate result;
            OptionTask thisTask = item as OptionTask;
            OptionTask previous = GetPreviousItem(item, container) as OptionTask;
            // Example: keys A, A, B give Category, Item, Category; an item with no previous one
            // always gets the category template.
            if ((previous == null) || (thisTask.CategoryKey != previous.CategoryKey))
            {
                result = CategoryTemplate;
            }
            else result = ItemTemplate;

            return result;
        }

        private object GetPreviousItem(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            CollectionViewSource viewSource = element.TryFindResource("RcrOptionTasksGroupViewSource") as CollectionViewSource;
            ListCollectionView theList = viewSource.View as ListCollectionView;
            // Position comes from the view, so its sort and grouping order count, not the source
            // order; an item missing from the view gives a negative index and so no previous item.
            int idx = theList.IndexOf(item);
            --idx;
            object result = null;

            if (idx >= 0)
            {
                result = theList.GetItemAt(idx);
            }

            return result;
        }

    }
}
