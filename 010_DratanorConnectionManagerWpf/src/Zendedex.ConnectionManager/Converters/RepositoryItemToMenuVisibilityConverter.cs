/*
 * Controls visibility for navigation nodes. Every repository view model is visible, a folder is
 * visible only when its repository is Local, and anything else is collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class RepositoryItemToMenuVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Resolved from the MvvmCross IoC container on first use of the type, so the provider must
        /// be registered before any binding creates this converter.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            if (value is RepositoryViewModel)
            {
                visibility = Visibility.Visible;
            }
            else
            {
                FolderViewModel folderModel = value as FolderViewModel;
                if (folderModel != null)
                {
                    // Any exception from the repository lookup is swallowed, leaving the folder
                    // collapsed instead of breaking the binding.
                    try
                    {
                        if (repositoryProvider.GetRepository(folderModel.RepositoryId).Type == Common.Constants.SecretRepositoryType.Local)
                        {
                            visibility = Visibility.Visible;
                        }
                    }
                    catch { }
                }
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

}
