/*
 * Defines values that report unsaved changes and can save them, plus containers holding a list of
 * such values.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface IValue
    {
        bool HasChanges { get; }
        void Save();
    }

    public interface IValueContainer
    {
        List<IValue> Container { get; }
    }
}
