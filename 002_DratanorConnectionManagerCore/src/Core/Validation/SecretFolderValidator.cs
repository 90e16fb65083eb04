/*
 * Sets FluentValidation rules for a SecretFolder: the repository id must be non-null, and the name
 * must be non-empty, match SecretNameExpression and be at most 128 characters long. Each rule on
 * Name is its own RuleFor, so one bad name can produce several localized messages.
 */
namespace Dratanor.ConnectionManager.Core.Validation
{
    using FluentValidation;
    using Common.Models;
    using Core.Localization;

    public class SecretFolderValidator : AbstractValidator<SecretFolder>
    {
        public SecretFolderValidator(ILocalization localization)
        {
            this.RuleFor(x => x.SecretRepositoryId)
               .NotNull();

            this.RuleFor(x => x.Name)
                .NotEmpty().WithMessage(localization.GetValidationText("Common_NameIsEmpty"));

            this.RuleFor(x => x.Name)
                .Matches(ValidationExpressions.SecretNameExpression).WithMessage(localization.GetValidationText("Common_NameIsInvalid"));

            this.RuleFor(x => x.Name)
                .Length(0, 128).WithMessage(localization.GetValidationText("Common_NameIsObsoleteRange"));
            }
        }
}
