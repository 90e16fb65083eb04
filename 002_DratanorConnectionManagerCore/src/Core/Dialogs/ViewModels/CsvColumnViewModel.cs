/*
 * A bindable column entry that holds a name and an order position. Setting either property raises
 * a change notification so bound views update.
 */
#nullable enable
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

public class CsvColumnViewModel : MvxViewModel
{
    private string name;
    private int order;

    public CsvColumnViewModel()
    {
    }

    public string Name
    {
        get => name;
        set
        {
            name = value;
            RaisePropertyChanged();
        }
    }

    public int Order
    {
        get => order;
        set
        {
            order = value;
            RaisePropertyChanged();
        }
    }
}
