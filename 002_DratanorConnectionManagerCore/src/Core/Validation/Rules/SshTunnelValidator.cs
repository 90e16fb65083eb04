/*
 * Validates an SshTunnel's forwarding endpoints with FluentValidation. The local and destination
 * ports must both match the shared port pattern, and the destination server must pass the
 * host-name check. The localized error texts are looked up once, in the constructor.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using FluentValidation;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;

public class SshTunnelValidator : AbstractValidator<SshTunnel>
{
    public SshTunnelValidator(ILocalization localization)
    {
        RuleFor( tunnel => tunnel.LocalPort)
            .Matches( RegexValidations.PortExpression )
            .WithMessage( localization.GetValidationText( "errorPort" ) );

        RuleFor( tunnel => tunnel.DestinationServer )
            .Must( RegexValidations.IsValidHostName )
            .WithMessage( localization.GetValidationText( "errorInvalidMachinename" ) );

        RuleFor( tunnel => tunnel.DestinationPort )
            .Matches( RegexValidations.PortExpression )
            .WithMessage( localization.GetValidationText( "errorPort" ) );
    }
}
