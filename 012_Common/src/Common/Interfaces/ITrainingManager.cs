/*
 * Declares the training dialogs a manager can show. Each enum member's TrainingData attribute ties
 * it to a config key, localization keys for title, message and tip, and a help page.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public enum TrainingEnum
    {
        [TrainingData(GeneralConfigKey.TrainingDialogWebLauncherHide,
           titleKey: "web_launcher_training_title",
           messageKey: "web_launcher_training_message",
           tipKey: "web_launcher_training_tip",
           learnMoreUrl: "https://docs.example/online-help/connection-manager/launchers/wpf-launcher.htm")]
        WebLauncher
    }

    public interface ITrainingManager
    {
        Task ShowTraining(TrainingEnum training);
    }
}
