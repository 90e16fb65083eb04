/*
 * Validates a SecretServerRepository with FluentValidation rules set up in the constructor. User
 * name and password are required only for auth types other than Windows and OAuth. The URL must be
 * an absolute URI, a pin code is checked only for local auth with pin-code two-factor, and the
 * password is capped at 128 characters.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.SecureStrings;
using FluentValidation;
using System.Text.RegularExpressions;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;
public class SecretServerRepositoryValidator : AbstractValidator<SecretServerRepository>
{
    public SecretServerRepositoryValidator(ILocalization localization)
    {
        RuleFor(repository => repository.Name).NotNull();
        RuleFor(repository => repository.Name).NotEmpty();
        RuleFor(repository => repository.UserName)
            .Must((repository, s) =>
            {
                bool result = !string.IsNullOrWhiteSpace(s);
                // For Windows and OAuth the result is forced to true, so any user name, even a
                // blank one, passes.
                if (repository.AuthType == Common.Constants.SecretServerAuthType.Windows
                || repository.AuthType == Common.Constants.SecretServerAuthType.OAuth)
                {
                    result = true;
                }

                return result;
            });
        RuleFor(repository => repository.Password)
            .Must((repository, s) =>
            {
                bool result = !s.IsNullOrEmpty();
                // This is the same override as for the user name, so a password is required only
                // when AuthType is neither Windows nor OAuth.
                if (repository.AuthType == Common.Constants.SecretServerAuthType.Windows
                || repository.AuthType == Common.Constants.SecretServerAuthType.OAuth)
                {
                    result = true;
                }

                return result;
            })
            ;
        RuleFor(repository => repository.Url).Must(uri => Uri.IsWellFormedUriString(uri, UriKind.Absolute)).WithMessage
            (localization.GetValidationText("invalid_url"));
        RuleFor(repository => repository.PinCode).Must((repository, s) =>
        {

            var result = true;
            // Only local auth combined with PinCode two-factor checks the pin, and every other
            // combination passes. In that case a null pin, or one that does not match
            // PinCodeExpression, fails with the two_factor_auth_wrong message.
            if(repository.AuthType == Common.Constants.SecretServerAuthType.Local)
            {
                if (repository.TwoFactorAuthType == Common.Constants.SecretServerTwoFactorAuthType.PinCode)
                {
                    Regex regex = new Regex(RegexValidations.PinCodeExpression);
                    if (repository.PinCode == null || !regex.IsMatch(repository.PinCode))
                    {
                        result = false;
                    }
                }
            }

            return result;
        }).WithMessage
                (localization.GetValidationText("two_factor_auth_wrong"));
        // A null password passes this rule, while any other password is capped at 128 characters
        // whatever the auth type.
        RuleFor(repository => repository.Password).Must(secStr => secStr == null || secStr.Length <= 128).WithMessage(
            localization.GetValidationText("password_length_exceed"));
    }
}
