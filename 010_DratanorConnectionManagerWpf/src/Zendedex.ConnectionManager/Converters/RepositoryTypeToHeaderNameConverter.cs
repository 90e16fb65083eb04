/*
 * Chooses the localized column header for the explorer grid from the current repository. Non-local
 * repositories get the template header; all other values get the secret-type header.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross.Localization;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class RepositoryTypeToHeaderNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // A new language binder is created on every call, reading texts under the
            // ExplorerViewModel key of the Dratanor.ConnectionManager namespace.
            IMvxLanguageBinder binder = new MvxLanguageBinder("Dratanor.ConnectionManager", "ExplorerViewModel");

            // The secret-type text is the default, so null or non-repository values get the same
            // header as a local repository.
            string headerName = binder.GetText("GridHeader_SecretType");
            RepositoryViewModel repometamodel = value as RepositoryViewModel;
            if (repometamodel != null)
            {
                if (repometamodel.IsLocalRepository)
                    headerName = binder.GetText("GridHeader_SecretType");
                else
                    headerName = binder.GetText("GridHeader_Template");
            }

            return headerName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

    }
}
