/*
 * Shows or collapses explorer elements according to the explorer's content state, with the
 * parameter string naming the element. Local states show "unlocked". Both Secret Server states
 * show "locked". RepositorySecretServerLocked also shows "unlock", and plain
 * RepositorySecretServer shows "unlocking". Everything else is collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class RepositoryIsUnlockingToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = parameter as string;
            Visibility visibility = Visibility.Collapsed;
            // Value must be a boxed ExplorerContentType. Parameter must be a non-null string
            // whenever the state is one of the tested values, since Equals is called on it.
            ExplorerContentType explorerState = (ExplorerContentType)value;
            if (explorerState == ExplorerContentType.RepositoryLocal || explorerState == ExplorerContentType.FolderLocal || explorerState == ExplorerContentType.ResultsLocal)
            {

                if (param.Equals("unlocked"))
                    visibility = Visibility.Visible;

            }
            if(explorerState == ExplorerContentType.RepositorySecretServer || explorerState == ExplorerContentType.RepositorySecretServerLocked)
            {
                if (param.Equals("locked"))
                    return Visibility.Visible;
                
            }
            // Example: RepositorySecretServerLocked with "unlock" fails the "locked" test above
            // and returns Visible here. With any unmatched parameter, the result stays Collapsed.
            if(explorerState == ExplorerContentType.RepositorySecretServerLocked && param.Equals("unlock"))
            {
                return Visibility.Visible;
            }
           
            if (explorerState == ExplorerContentType.RepositorySecretServer && param.Equals("unlocking"))
            {
                return Visibility.Visible;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
