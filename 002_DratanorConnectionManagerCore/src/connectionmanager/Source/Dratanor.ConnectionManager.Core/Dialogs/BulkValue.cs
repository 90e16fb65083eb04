/*
 * Extends Value with a Value property that handles empty or default input specially, and a Save
 * that writes the edited value either to every entity in Many or to the single One.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  public partial class BulkValue<TEntity, TField> : Value<TEntity, TField> where TEntity : class
  {
    readonly List<TEntity> Many;

    public string PlaceHolder { get; }

    public bool Required { get; }

    public TField Value
    {
      get { return CurrentValue; }
      set
      { 
        // If value is "" while CurrentValue is null, CurrentValue stays null; otherwise a default
        // value (null, 0) reverts to StartValue, and any other value is taken as is.
        CurrentValue = ((((value as string) != "") || (CurrentValue != null)) ? (Equals(value, default(TField)) ? StartValue : value) : CurrentValue);
        ViewModel.RaisePropertyChanged(Property.Name);
      }
    }


    public void Save(bool save = false)
    {
      // Nothing is written when unchanged, or when the value is null and null is not allowed or
      // empty edits are ignored.
      if (!HasChanges || (CurrentValue == null && (!canBeNull || ignoreEmptyChanges)))
        return;

      // Passing save = true writes only to One, even when Many is set.
      if (Many != null && !save)
      {
        foreach (var item in Many)
          Property.SetValue(item, CurrentValue);
      }
      else
        Property.SetValue(One, CurrentValue);
    }
  }
}
