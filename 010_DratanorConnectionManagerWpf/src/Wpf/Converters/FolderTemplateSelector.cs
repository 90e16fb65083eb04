using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using System.Windows;
using System.Windows.Controls;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Separates templates of elements depends on their roles(Folder, Repository).
    /// </summary>
    public class FolderTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FolderTemplate { get; set; }
        public DataTemplate RepositoryTemplate { get; set; }

        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate"/> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate"/> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items other than FolderViewModel go to the base selector, which returns null by
            // default.
            if (item is FolderViewModel)
            {
                return FolderTemplate;
            }

            return base.SelectTemplate(item, container);
        }
    }
}
