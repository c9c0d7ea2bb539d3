using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valletra.PluginFramework;

namespace PelvaNia
{
    /// <summary>
    /// The category shelf. Choosing a category shows its guide page.
    /// </summary>
    public partial class CategoryList : UserControl
    {
        /// <summary>
        /// Key of the startup category (the saved StartupKey).
        /// </summary>
        public static readonly DependencyProperty DefaultCategoryKeyProperty =
            DependencyProperty.Register("DefaultCategoryKey", typeof(string), typeof(CategoryList));

        private bool _highlighting = false;

        public CategoryList()
        {
            InitializeComponent();
            _Categories.ItemsSource = PluginMgr.Current.CategoryList;
        }

        /// <summary>
        /// Marks the category and shows its guide page, if it has one.
        /// </summary>
        public void SelectCategory(Category category)
        {
            HighlightCategory(category);
            if (category != null && category.GuidePageTask != null)
            {
                PluginMgr.Current.SelectTask(category.GuidePageTask);
            }
        }

        /// <summary>
        /// Marks the category of the task on show, without selecting anything.
        /// </summary>
        public void HighlightCategory(Category category)
        {
            _highlighting = true;
            _Categories.SelectedItem = category;
            _highlighting = false;
        }

        private void Categories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_highlighting && _Categories.SelectedItem != null)
            {
                SelectCategory(_Categories.SelectedItem as Category);
            }
        }

        /// <summary>
        /// A click on the highlighted category, which selects nothing new, shows its guide page again.
        /// </summary>
        private void Category_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;
            if (item.IsSelected)
            {
                SelectCategory(item.Content as Category);
            }
        }
    }
}
