using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converter to convert a folder to visibility.
    /// </summary>
    public class FolderToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Resolved once when the type is first used, so the provider must be registered in the IoC
        /// container before any binding uses this converter.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider
               = Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">Parameter to specify visibility.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must read "True" or "False", in any case. A null parameter or other
            // text throws here, outside the try below.
            var isLocal = bool.Parse(parameter.ToString());
            Visibility visibility = Visibility.Collapsed;
            var folder = value as FolderViewModel;
            if (folder != null)
            {
                // Any failure while looking up the repository leaves the element Collapsed.
                try
                {
                    var repository = repositoryProvider.GetRepository(folder.RepositoryId);
                    if (repository != null)
                    {
                        // Visible when the repository's locality matches the parameter: a local
                        // repository with "True", a non-local one with "False".
                        if (!(repository.Type == SecretRepositoryType.Local ^ isLocal))
                        {
                            visibility = Visibility.Visible;
                        }
                        else
                        {
                            visibility = Visibility.Collapsed;
                        }
                    }
                }
                catch
                {

                }
            }

            return visibility;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
