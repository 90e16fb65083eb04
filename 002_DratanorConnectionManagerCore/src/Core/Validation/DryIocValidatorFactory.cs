/*
 * Lets FluentValidation find validators in a DryIoc container: CreateInstance resolves the
 * requested validator type and returns null, rather than throwing, when nothing is registered for
 * it.
 */
namespace Dratanor.ConnectionManager.Core.Validation
{
    using DryIoc;
    using FluentValidation;

    public class DryIocValidatorFactory : ValidatorFactoryBase
    {
        private readonly IResolverContext context;

        public DryIocValidatorFactory(IResolverContext context)
        {
            this.context = context;
        }

        public override IValidator CreateInstance(System.Type validatorType)
        {
            return this.context.Resolve(validatorType, IfUnresolved.ReturnDefault) as IValidator;
        }
    }
}
