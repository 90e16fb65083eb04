using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  // The bulk edit dialogs' constructor (written from its callers): the value the edited items share (the single item's
  // when there is no list), or the given default (with the "multiple values" place holder) where they differ; secure
  // values start empty.
  public partial class BulkValue<TEntity, TField>
  {
    readonly bool canBeNull;
    readonly bool ignoreEmptyChanges;

    public BulkValue(MvxViewModel viewModel, TEntity one, List<TEntity> many, string propertyName, bool canBeNull = true, bool required = false,
      bool showPlaceHolder = true, bool secure = false, TField defaultValue = default, bool ignoreEmptyChanges = false)
      : base(viewModel, propertyName, defaultValue)
    {
      One = one;
      Many = many;
      Required = required;
      this.canBeNull = canBeNull;
      this.ignoreEmptyChanges = ignoreEmptyChanges;
      Property = typeof(TEntity).GetProperty(propertyName);

      var values = (many != null && many.Count > 0 ? many : one != null ? new List<TEntity> { one } : new List<TEntity>())
        .Where(item => item != null).Select(item => (TField)Property.GetValue(item)).Distinct().ToList();
      if (!secure && values.Count == 1)
        CurrentValue = StartValue = values[0];
      else if (showPlaceHolder && values.Count > 1 && Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<ILocalization>(out var localization))
        PlaceHolder = localization.TryGetText(viewModel.GetType().Name, "TextBlock_MultipleValues");
    }
  }
}
