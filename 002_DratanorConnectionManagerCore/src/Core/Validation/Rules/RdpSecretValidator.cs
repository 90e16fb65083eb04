/*
 * Validates an RdpSecret with FluentValidation rules set up in the constructor. Five fields must
 * be present, ComputerName must pass the host-name check, Name is capped at 128 characters and
 * Port must match the port pattern, with localized messages for the last three.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using FluentValidation;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;

public class RdpSecretValidator : AbstractValidator<RdpSecret>
{
    public RdpSecretValidator(ILocalization localization)
    {
        RuleFor(secret => secret.SecretRepositoryId).NotNull();
        RuleFor(secret => secret.Name).NotEmpty();
        RuleFor(secret => secret.ColorDepth).NotNull();
        RuleFor(secret => secret.DesktopSize).NotNull();
        RuleFor(secret => secret.Audio).NotNull();
        RuleFor(secret => secret.ComputerName)
            .Must(RegexValidations.IsValidHostName)
            .WithMessage(localization.GetValidationText("rdp_host_invalid_error_title"));
        // Name has two rules: NotEmpty rejects a missing name, and this one only caps length, so a
        // 129-character name fails with the localized length message.
        RuleFor(secret => secret.Name)
            .Length(0, 128)
            .WithMessage(localization.GetValidationText("rdp_name_length"));
        RuleFor(secret => secret.Port)
            .Matches(RegexValidations.PortExpression)
            .WithMessage(localization.GetValidationText("rdp_connection_port_error_title"));
    }
}
