/*
 * Shows a training dialog for a TrainingEnum value, driven by the TrainingDataAttribute on that
 * enum member. The attribute supplies the title, message, tip and URL, plus the config key holding
 * the member's disabled flag. The dialog opens through MvvmCross navigation only when that config
 * value parses as false. Answering "do not show again" stores true under the same key per user.
 * Any failure is logged as a warning rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public class TrainingManager : ITrainingManager
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IAppSettings _settings;
        private readonly ILogger<ITrainingManager> _logger;

        public TrainingManager(IMvxNavigationService navigationService, IAppSettings settings, ILoggerFactory loggerProvider)
        {
            _navigationService = navigationService;
            _settings = settings;
            _logger = loggerProvider.CreateLogger<TrainingManager>();
        }

        public async Task ShowTraining(TrainingEnum training)
        {
            try
            {
                // Reflection finds the enum field with the same name. A member without the
                // attribute makes attribute[0] throw, which the catch turns into a warning.
                var attribute = typeof(TrainingEnum)
                   .GetMember(training.ToString())
                   .FirstOrDefault(member => member.DeclaringType == typeof(TrainingEnum))
                   .GetCustomAttributes(typeof(TrainingDataAttribute), false);

                var data = (TrainingDataAttribute)attribute[0];

                bool TrainingDisabled;
                // A missing or non-boolean config value fails TryParse, so the training is skipped
                // rather than shown.
                if (bool.TryParse(_settings.GetConfigValue(data.ConfigKey, false, false), out TrainingDisabled) && !TrainingDisabled)
                {
                    var trainingRequest = new TrainingRequest(data.Title, data.Message, data.Tip, data.Url);
                    // Awaits until the dialog returns its response.
                    var trainingResponse = await _navigationService.Navigate<TrainingDialogViewModel, TrainingRequest, TrainingResponse>(trainingRequest);

                    if (trainingResponse.DoNoShowAgain)
                        _settings.SetConfigPerUserValue(data.ConfigKey, true.ToString());
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Unable to proccess training.");
            }
        }
    }
}
