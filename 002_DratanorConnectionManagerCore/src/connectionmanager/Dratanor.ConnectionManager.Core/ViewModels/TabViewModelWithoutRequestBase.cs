/*
 * Base for tab view models that take no navigation parameter, using DummyRequest as their request
 * type.
 */
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public abstract class TabViewModelWithoutRequestBase :
        TabViewModelBase<DummyRequest>
    {
        protected TabViewModelWithoutRequestBase()
        {
        }
    }
}
