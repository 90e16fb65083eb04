/*
 * Edits a property whose value is one of a list of keys, keeping the chosen list index as the int
 * CurrentValue of the base Value. Labels come from val, string keys, int keys' ToString, or
 * localized text for other key types. When Restricted, index 0 stands for "no key": V is shifted
 * down by one, and saving index 0 writes default(TKey). Values shows every label only when isMac;
 * otherwise the first entry is dropped.
 */
using System;
using System.Collections.Generic;
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using MvvmCross;
using System.Linq;
using MvvmCross.Localization;
using Dratanor.ConnectionManager.Common.Utils;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  public class ContainerValue<TEntity, TKey> : Value<TEntity, int>, IValue where TEntity : class where TKey : class
  {
    private List<TKey> Keys;
    static IMvxLanguageBinder TextSource;

    List<string> values;
    List<string> selectableValues;

    public ContainerValue(bool isMac, MvxViewModel viewModel, string propertyName, TEntity one, List<TKey> keys, bool restricted, Action<int> update = null, List<string> val = null)
      : base(one, propertyName, update)
    {
      Keys = keys;
      Restricted = restricted;
      // The key type is taken from the first key, so keys must not be empty.
      Type type = keys[0].GetType();

      // The static text source is resolved once and shared by all instances.
      if (TextSource == null)
        TextSource = Mvx.IoCProvider.GetSingleton<ILocalization>().GetTextSource("EnumLocalization");

      if (val != null)
        values = val;
      else if (type == typeof(string))
        values = keys.Select(s => s as string).ToList();
      else if (type == typeof(int))
        values = keys.Select(s => s.ToString()).ToList();
      else
        values = keys.Select(s => TextSource.GetText($"{type.Name}_{s}")).ToList();

      selectableValues = isMac ? values : values.GetRange(1, values.Count - 1);

      TKey val2 = (TKey)Property.GetValue(one);
      // A key not found in the list gives index -1; a null property value gives index 0.
      Init(viewModel, propertyName, val2 != null ? keys.IndexOf(val2) : 0);
    }

    public string Value
    {
      get { return values[CurrentValue]; }
      set { base.V = values.IndexOf(value); }
    }

    public int Index
    {
      get { return CurrentValue; }
      set { base.V = value; }
    }

    public int V
    {
      // With Restricted, CurrentValue 3 reads as V 2, and setting V 2 stores 3.
      get { return CurrentValue - (Restricted ? 1 : 0); }
      set { base.V = value + (Restricted ? 1 : 0); }
    }

    void IValue.Save()
    {
      // When Restricted, an index of 0 or below saves default(TKey) instead of a key.
      if (HasChanges)
        Property.SetValue(One, CurrentValue <= 0 && Restricted ? default(TKey) : Keys[CurrentValue]);
    }

    public override string ToString()
    {
      return CurrentValue <= 0 && Restricted ? null : values[CurrentValue];
    }

    public static implicit operator int(ContainerValue<TEntity, TKey> @object)
    {
      return @object.V;
    }

    public List<string> Values
    {
      get { return selectableValues; }
    }

    public bool Restricted
    {
      get;
      set;
    }
  }
}
