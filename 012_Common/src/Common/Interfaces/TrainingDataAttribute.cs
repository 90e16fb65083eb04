using System;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    /// <summary>
    /// Describes the training dialog shown for a <see cref="TrainingEnum"/> value and the config key that hides it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TrainingDataAttribute : Attribute
    {
        public TrainingDataAttribute(GeneralConfigKey configKey, string titleKey, string messageKey, string tipKey, string learnMoreUrl)
        {
            ConfigKey = configKey;
            Title = titleKey;
            Message = messageKey;
            Tip = tipKey;
            Url = learnMoreUrl;
        }

        public GeneralConfigKey ConfigKey { get; }

        public string Title { get; }

        public string Message { get; }

        public string Tip { get; }

        public string Url { get; }
    }
}
