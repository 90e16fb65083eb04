/*
 * Supplies the shared local-folder context menu for entities whose repository is Local, and null
 * for everything else. The menu comes from the public static LocalFolderContextMenu field, which
 * must be assigned before bindings run; otherwise local entities also get null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class RepositoryTypeToContextMenuConverter : IValueConverter
    {
        public static ContextMenu LocalFolderContextMenu;
        private static readonly ISecretRepositoriesProvider repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RepositoryEntityViewModel folderModel = value as RepositoryEntityViewModel;
            // A null or non-entity value makes folderModel null. The resulting exception, like any
            // lookup failure, is caught, so the binding gets no menu.
            try
            {
                return repositoryProvider.GetRepository(folderModel.RepositoryId).Type == Common.Constants.SecretRepositoryType.Local ? LocalFolderContextMenu : null;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

}
