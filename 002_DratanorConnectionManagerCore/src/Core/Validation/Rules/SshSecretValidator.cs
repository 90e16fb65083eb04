/*
 * Validates an SshSecret with FluentValidation rules that require a repository id and name, cap
 * the name length, and check the computer name and port through shared helpers, with error texts
 * resolved from localization when the validator is built.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using FluentValidation;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;

public class SshSecretValidator : AbstractValidator<SshSecret>
{
    public SshSecretValidator(ILocalization localization)
    {
        RuleFor( secret => secret.SecretRepositoryId ).NotNull();
        RuleFor( secret => secret.Name ).NotEmpty();
        RuleFor( secret => secret.ComputerName )
            .Must( RegexValidations.IsValidHostName )
            .WithMessage( localization.GetValidationText( "errorInvalidMachinename" ) );
        // The lower bound of 0 leaves empty names to the NotEmpty rule above, so only names longer
        // than 128 characters fail here.
        RuleFor( secret => secret.Name )
            .Length( 0, 128 )
            .WithMessage( localization.GetValidationText( "errorMachinename" ) );
        RuleFor( secret => secret.Port )
            .Matches( RegexValidations.PortExpression )
            .WithMessage( localization.GetValidationText( "errorPort" ) );
    }
}
