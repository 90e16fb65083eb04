/*
 * Validates UserSettings with FluentValidation. It requires the RDP and SSH sections, checks both
 * ports against the shared pattern, and requires the RDP display and audio choices and the SSH
 * terminal character set and font.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using FluentValidation;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;

public class UserSettingsValidator : AbstractValidator<UserSettings>
{
    public UserSettingsValidator(ILocalization localization)
    {
        RuleFor(settings => settings.RdpSettings).NotNull();
        RuleFor(settings => settings.SshSettings).NotNull();
        //RDPSettings
        RuleFor(settings => settings.RdpSettings.Port)
            .Matches(RegexValidations.PortExpression)
            .WithMessage(localization.GetValidationText("errorPort"));

        // Audio, ColorDepth and DesktopSize only need a value, and no set of allowed values is
        // checked here.
        RuleFor(settings => settings.RdpSettings.Audio).NotNull();
        RuleFor(settings => settings.RdpSettings.ColorDepth).NotNull();
        RuleFor(settings => settings.RdpSettings.DesktopSize).NotNull();


        //SSHSettings

        RuleFor(settings => settings.SshSettings.Port)
            .Matches(RegexValidations.PortExpression)
            .WithMessage(localization.GetValidationText("errorPort"));

        RuleFor(settings => settings.SshSettings.CharacterSet).NotEmpty();
        RuleFor(settings => settings.SshSettings.Font).NotEmpty();
        // Both bounds are exclusive, so a FontSize of 0 or 500 itself fails.
        RuleFor(settings => settings.SshSettings.FontSize).GreaterThan(0).LessThan(500);
    }
}
