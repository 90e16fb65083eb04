/*
 * Validates a host: the computer name through a RegexValidations check and the port against the
 * PortExpression pattern, each with its own localized message.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using FluentValidation;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;

public class HostValidator : AbstractValidator<Host>
{
    public HostValidator(ILocalization localization)
    {
        RuleFor(x => x.ComputerName)
            .Must(RegexValidations.IsValidHostName)
            .WithMessage(localization.GetValidationText("ValHostComputerName"));

        RuleFor(x => x.Port)
            .Matches(RegexValidations.PortExpression)
            .WithMessage(localization.GetValidationText("ValHostPort"));
    }
}
