/*
 * Contract that validates any object, returning a FluentValidation result.
 */
using FluentValidation.Results;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public interface IValidation
    {
        ValidationResult Validate<T>(T instance);
    }
}
