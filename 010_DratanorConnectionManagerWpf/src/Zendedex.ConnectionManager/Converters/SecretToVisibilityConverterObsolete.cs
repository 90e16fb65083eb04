/*
 * Shows an element for a repository entity in two cases. With no parameter, the entity must be a
 * secret view model. With a boolean parameter, its repository-is-Local flag must equal that
 * boolean. Every other case returns Hidden, which keeps the element's layout space, unlike a
 * collapsed result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    [Obsolete]
    public class SecretToVisibilityConverterObsolete : IValueConverter
    {
        /// <summary>
        /// Set lazily from the MvvmCross IoC container on the first conversion that reaches the
        /// repository lookup, then shared by all instances.
        /// </summary>
        private static ISecretRepositoriesProvider repositoryProvider;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool useParameter = false;
            bool parameterBool = false;
            if(parameter == null)
            {
                useParameter = true;
            } else
            {
                // A non-null parameter must render as "true" or "false" in any letter case, or
                // bool.Parse throws.
                parameterBool = bool.Parse(parameter.ToString());
            }

            Visibility visibility = Visibility.Hidden;

            RepositoryEntityViewModel model = value as RepositoryEntityViewModel;
            if (model != null && model.RepositoryId != null)
            {
                if (repositoryProvider == null)
                {
                    repositoryProvider = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();
                }

                var repo = repositoryProvider.GetRepository(model.RepositoryId);

                if (repo != null)
                {
                    if (useParameter)
                    {
                        visibility = (model is SecretServerSecretViewModel || model is SecretViewModel) ? Visibility.Visible : Visibility.Hidden;
                    }
                    else
                    {
                        // Example: parameter "False" with a non-local repository gives !(false ^
                        // false), which is true, so Visible.
                        visibility = !(repo.Type == SecretRepositoryType.Local ^ parameterBool) ? Visibility.Visible : Visibility.Hidden;
                    }
                }
                
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
