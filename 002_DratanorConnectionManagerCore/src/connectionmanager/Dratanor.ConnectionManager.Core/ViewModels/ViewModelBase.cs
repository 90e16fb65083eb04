/*
 * Base MvvmCross view model for a request of type TRequest, with localized text keyed by the
 * concrete class.
 */
using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract class ViewModelBase<TRequest> : MvxViewModel<TRequest>
        where TRequest : class
    {
        protected ViewModelBase()
        {

        }

        /// <summary>
        /// Builds a new binder on each access, named after the runtime type, so each subclass reads
        /// its own texts.
        /// </summary>
        public IMvxLanguageBinder TextSource
            => new MvxLanguageBinder("Dratanor.ConnectionManager", GetType().Name);

        public virtual string Title
            => TextSource.GetText("Title");

        public override void Prepare(TRequest parameter)
        {
            // Empty
        }
    }
}
