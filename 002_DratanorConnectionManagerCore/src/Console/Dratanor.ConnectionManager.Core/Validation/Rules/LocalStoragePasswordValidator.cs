/*
 * Validates a locally stored password and its confirmation with FluentValidation. Each requirement
 * is a separate rule whose check comes from RegexValidations and whose localized message is looked
 * up once, when the validator is built. A password that misses several requirements therefore gets
 * one message for each failed check.
 */
using System.Security;
using Dratanor.ConnectionManager.Core.Localization;
using FluentValidation;

namespace Dratanor.ConnectionManager.Core.Validation.Rules;

public class LocalStoragePassword
{
    public SecureString? Password { get; set; }

    public SecureString? ConfirmPassword { get; set; }
}

public class LocalStoragePasswordValidator : AbstractValidator<LocalStoragePassword>
{
    public LocalStoragePasswordValidator(ILocalization localization)
    {
        // Both properties are nullable SecureString values, so every check receives a value that
        // may be null. The empty check is listed first, but the rules after it still run on their
        // own.
        RuleFor(x => x.Password)
            .Must(RegexValidations.IsPasswordNotEmpty)
            .WithMessage(localization.GetValidationText("ValLocalStoragePasswordNotEmpty"));

        RuleFor(x => x.Password)
            .Must(RegexValidations.IsPasswordLengthSatisfy)
            .WithMessage(localization.GetValidationText("ValPasswordExceedsMinLength"));

        RuleFor(x => x.Password)
            .Must(RegexValidations.IsPasswordUpperCaseSatisfy)
            .WithMessage(localization.GetValidationText("ValPasswordUpperCase"));

        RuleFor(x => x.Password)
            .Must(RegexValidations.IsPasswordLowerCaseSatisfy)
            .WithMessage(localization.GetValidationText("ValPasswordLowerCase"));

        RuleFor(x => x.Password)
            .Must(RegexValidations.IsPasswordNumberSatisfy)
            .WithMessage(localization.GetValidationText("ValPasswordDigit"));

        RuleFor(x => x.Password)
            .Must(RegexValidations.IsPasswordSpecialSymbolSatisfy)
            .WithMessage(localization.GetValidationText("ValPasswordNonAlphanum"));

        RuleFor(x => x.ConfirmPassword)
            .Must(RegexValidations.IsPasswordConfirmPassword)
            .WithMessage(localization.GetValidationText("ValPasswordAreNotSame"));
    }
}
