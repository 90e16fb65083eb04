/*
 * Shows an element only for folder view models whose repository the provider reports as a Secret
 * Server. Secret Server repository view models and every other value stay collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class SecretServerItemToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Resolved once at type initialization from the MvvmCross IoC container, so the provider
        /// must be registered before the converter is first used.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            RepositoryViewModel repometamodel = value as RepositoryViewModel;
            // Secret Server repository nodes are kept collapsed here, so only folders can pass the
            // check below.
            if (repometamodel != null && repometamodel.IsSecretServerRepository)
            {
                visibility = Visibility.Collapsed;
            }
            else
            {
                FolderViewModel folderModel = value as FolderViewModel;
                if (folderModel != null)
                {
                    // Lookup exceptions are swallowed and leave the element collapsed.
                    try
                    {
                        if (repositoryProvider.GetRepository(folderModel.RepositoryId).Type == Common.Constants.SecretRepositoryType.SecretServer)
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
