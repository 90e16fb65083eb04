/*
 * Buffers an edit of one property of an entity, read and written by reflection. Init records the
 * start value, the edited value and the view model, and adds this instance to the view model's
 * container when it implements IValueContainer. V changes the value, calls the optional Update
 * callback and raises PropertyChanged. HasChanges compares the edited value with the start value,
 * and Save writes it back to the entity only when something changed.
 */
using System;
using System.Reflection;
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using MvvmCross;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  public class Value<TEntity, TField> : IValue where TEntity : class
  {
    private string PropertyName;

    protected TEntity One;
    private Action<TField> Update;

    protected PropertyInfo Property;
    protected MvxViewModel ViewModel;
    protected TField CurrentValue;
    protected TField StartValue;

    bool canEdit = true;

    protected Value(TEntity one, string propertyName, Action<TField> update)
    {
      One = one;
      Update = update;
      // GetProperty returns null for an unknown name.
      Property = One.GetType().GetProperty(propertyName);
    }

    public Value(MvxViewModel viewModel, string propertyName, TField value, Action<TField> update = null)
    {
      Update = update;
      // No entity here, so Property stays null and Save never writes.
      Init(viewModel, propertyName, value);
    }

    public Value(MvxViewModel viewModel, string propertyName, TEntity one, Action<TField> update = null)
      : this(one, propertyName, update)
    {
      Init(viewModel, propertyName, (TField)Property.GetValue(one));
    }

    protected void Init(MvxViewModel viewModel, string propertyName, TField value)
    {
      ViewModel = viewModel;
      PropertyName = propertyName;
      CurrentValue = StartValue = value;

      if(viewModel is IValueContainer viewModelContainer)
        viewModelContainer.Container.Add(this);
    }

    /// <summary>
    /// When editing is off, changes are never reported, so Save skips them.
    /// </summary>
    public bool HasChanges { get { return canEdit && !Equals(CurrentValue, StartValue); } }

    public TField V
    {
      get { return CurrentValue; }
      set
      {
        // Setting an equal value does nothing, so no callback or notification runs.
        if (!Equals(CurrentValue, value))
        {
          CurrentValue = value;
          if (Update != null)
            Update(CurrentValue);
          // Notifies using the name given to Init, not the entity property's name.
          ViewModel.RaisePropertyChanged(PropertyName);
        }
      }
    }

    public bool CanEdit
    {
      get { return canEdit; }
      set
      {
        canEdit = value;
        ViewModel.RaisePropertyChanged(PropertyName);
      }
    }

    public void Save()
    {
      if (HasChanges && Property != null)
        Property.SetValue(One, CurrentValue);
    }

    /// <summary>
    /// Lets a Value be used directly as its current field value.
    /// </summary>
    public static implicit operator TField(Value<TEntity, TField> @object)
    {
      return @object.CurrentValue;
    }
  }
}
