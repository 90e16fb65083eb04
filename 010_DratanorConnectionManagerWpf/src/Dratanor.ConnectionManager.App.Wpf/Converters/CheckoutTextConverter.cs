/*
 * Produces the checkout texts for a secret, chosen by the converter parameter: the checked-out
 * user's initials, the remaining time, or the localized checkout and access-expiry messages. The
 * localization service and logger are static fields taken from the MvvmCross container when an
 * instance is built, so the container must be ready before XAML creates one. Any exception while
 * formatting is logged and gives an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Localization;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class CheckoutTextConverter : IValueConverter
    {
        private static ILocalization localization;

        private static ILogger<CheckoutTextConverter> logger;

        public CheckoutTextConverter()
        {
            // The localization service is resolved once and shared by all instances, while the
            // static logger is replaced on every construction.
            if (localization == null)
            {
                localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            }

            logger = Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<CheckoutTextConverter>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valuestring = parameter as string;
            string result = string.Empty;
            IMvxLanguageBinder tabLocalization = localization.GetTextSource("ExplorerViewModel");
            var secret = value as SecretServerSecretViewModel;
            // A value that is not a secret view model, or has no SecretData, gives an empty
            // string.
            if (secret != null && secret.SecretData != null)
            {
                try
                {
                    // Each parameter value is tested separately; an unknown parameter leaves the
                    // result empty.
                    if (valuestring == "caption")
                    {
                        logger.LogDebug("Caption: " + secret.SecretData.CheckedOutUserDisplayName);
                        if (!string.IsNullOrWhiteSpace(secret.SecretData.CheckedOutUserDisplayName))
                        {
                            var caption = string.Empty;                            
                            // Takes the upper-cased first letter of each space-separated word,
                            // e.g. "blue sky team" gives "BST". Two adjacent spaces produce an
                            // empty word whose ElementAt(0) throws, which ends in the catch with
                            // an empty result.
                            secret.SecretData.CheckedOutUserDisplayName.Split(' ').ToList().ForEach(w => caption += w.ToUpper().ElementAt(0).ToString());
                            result = caption;
                        }
                    }

                    if (valuestring == "checkin_time")
                    {
                        logger.LogDebug($"CheckinTime: {secret.SecretData.CheckOutMinutesRemaining}");
                        // The remaining minutes are formatted by GetDayHourMinute using the
                        // ExplorerViewModel text source, then a trailing period is added.
                        result = secret.SecretData.CheckOutMinutesRemaining.GetDayHourMinute(tabLocalization) + ".";
                    }

                    if (valuestring == "checkout")
                    {
                        logger.LogDebug($"Checkout: {secret.SecretData.CheckOutIntervalMinutes}");
                        // The formatted checkout interval is passed as the first format argument
                        // to the localized Property_CheckOutMessage template.
                        result = string.Format(localization.GetText("ExplorerViewModel", "Property_CheckOutMessage"), secret.SecretData.CheckOutIntervalMinutes.GetDayHourMinute(tabLocalization));
                    }

                    if (valuestring == "byuser")
                    {
                        logger.LogDebug($"Byuser: {secret.SecretData.CheckOutMinutesRemaining}");
                        // The same as for checkout, but it uses the remaining minutes and the
                        // Property_AccessExpiresMessage template.
                        result = string.Format(localization.GetText("ExplorerViewModel", "Property_AccessExpiresMessage"), secret.SecretData.CheckOutMinutesRemaining.GetDayHourMinute(tabLocalization));
                    }
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Error in CheckoutTextConverter");
                    return result;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
