/*
 * Validates any object through its registered FluentValidation validator. The factory looks up the
 * validator for T, and an InvalidOperationException is thrown when it returns none, so every type
 * passed in needs a registered validator.
 */
namespace Dratanor.ConnectionManager.Core.Validation
{
    using System;
    using Common.Interfaces;
    using FluentValidation;
    using FluentValidation.Results;

    public class ValidationFacade : IValidation
    {
        private readonly IValidatorFactory validatorFactory;

        public ValidationFacade(IValidatorFactory validatorFactory)
        {
            this.validatorFactory = validatorFactory;
        }

        public ValidationResult Validate<T>(T instance)
        {
            var validator = this.validatorFactory.GetValidator<T>();

            if (validator is null)
            {
                throw new InvalidOperationException();
            }

            return validator.Validate(instance);
        }
    }
}
