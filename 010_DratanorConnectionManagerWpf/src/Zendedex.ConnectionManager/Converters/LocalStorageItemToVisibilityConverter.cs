/*
 * Decides whether a navigation item tied to local storage is shown. A repository view model shows
 * only when it is local and no parameter is given. A folder view model shows when the provider
 * reports its repository as Local, whatever the parameter.
 */
using Dratanor.ConnectionManager.Common.Constants;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class LocalStorageItemToVisibilityConverter : IValueConverter
    {

        /// <summary>
        /// Resolved once when the type is first used, so ISecretRepositoriesProvider must already
        /// be registered with the MvvmCross IoC container by then.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-blank string parameter keeps local repository nodes collapsed, while folder
            // nodes ignore it.
            bool param = !string.IsNullOrWhiteSpace(parameter as string);
            Visibility visibility = Visibility.Collapsed;

            RepositoryViewModel repositoryModel = value as RepositoryViewModel;
            if (repositoryModel != null && repositoryModel.IsLocalRepository && !param)
            {
                visibility = Visibility.Visible;
            }
            else
            {
                FolderViewModel folderModel = value as FolderViewModel;
                if (folderModel != null && repositoryProvider.GetRepository(folderModel.RepositoryId).Type == SecretRepositoryType.Local)
                {
                    visibility = Visibility.Visible;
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
