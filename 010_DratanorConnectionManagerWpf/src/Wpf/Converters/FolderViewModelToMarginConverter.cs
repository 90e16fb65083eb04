using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Convert Folder to Thickness/
    /// Generates "shift" for elements of TreeView in depends of Folder depth.
    /// </summary>
    public class FolderViewModelToMarginConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the specified values.
        /// </summary>
        /// <param name="values">Cascade from FolderViewModel and RepositoriesViewModel</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the folder. values[1] is either RepositoriesViewModel or
            // SelectSecretServerSecretDialogViewModel; any other object leaves the repository null
            // and the depth at 1.
            if (values.Count() >= 2)
            {
                var folder = values[0];
                var folderViewModel = folder as FolderViewModel;
                if (folderViewModel != null)
                {
                    RepositoryViewModel repository = null;
                    var repositoryViewModel = values[1] as RepositoriesViewModel;
                    if (repositoryViewModel != null)
                    {
                        repository = repositoryViewModel.Repositories.Where(r => r.Id == folderViewModel.RepositoryId).FirstOrDefault();
                    }
                    var setSecretRepositoryViewModel = values[1] as SelectSecretServerSecretDialogViewModel;
                    if (setSecretRepositoryViewModel != null)
                    {
                        repository = setSecretRepositoryViewModel.Repositories.Where(r => r.Id == folderViewModel.RepositoryId).FirstOrDefault();
                    }

                    // 15 units per level: a top-level folder (depth 1) indents 15, its child 30.
                    return new Thickness(GetDeepOfFolder(folderViewModel, repository) * 15, 0, 0, 0);
                }

            }
            return new Thickness(0);
        }

        /// <summary>
        /// Counts the folder itself plus each ancestor returned by GetParentViewModel. With no
        /// repository the loop stops after one step. A cycle in the parent chain would never end.
        /// </summary>
        private int GetDeepOfFolder(FolderViewModel folder, RepositoryViewModel repository)
        {
            var deep = 0;
            while (folder != null)
            {
                folder = repository?.GetParentViewModel(folder);
                deep++;
            }

            return deep;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; a TwoWay binding throws here.
            throw new NotImplementedException();
        }
    }
}
