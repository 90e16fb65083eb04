/*
 * Maps one source property to a CSV column and previews the value found there. IsError holds when
 * a required property has no column; an Order of -1 marks an unmapped column. UpdateSampleValue
 * reads the sample from CsvReader by column order, then tries to convert it to Type. If that
 * conversion fails, it sets IsValidationError, unless the sample is empty and the property
 * optional. The converted text replaces the sample when the result is a string.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Utils;
using MvvmCross.ViewModels;
using System;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  public class CsvPropertyMappingViewModel : MvxViewModel
  {
    private CsvColumnViewModel targetProperty;
    private string sourcePropertyDisplayName;
    private bool isValidationError;

    private string sourceProperty;
    private string sampleValue;
    private bool isRequired;

    public CsvPropertyMappingViewModel()
    {
    }

    public string SourceProperty
    {
      get { return sourceProperty; }
      set
      {
        sourceProperty = value;
        RaisePropertyChanged("SourceProperty");
      }
    }

    public string SourcePropertyDisplayName
    {
      get { return sourcePropertyDisplayName; }
      set
      {
        sourcePropertyDisplayName = value;
        RaisePropertyChanged("SourcePropertyDisplayName");
      }
    }

    public CsvColumnViewModel TargetProperty
    {
      get { return targetProperty; }
      set
      {
        targetProperty = value;
        RaisePropertyChanged("TargetProperty");
      }
    }

    public string SampleValue
    {
      get { return sampleValue; }
      set
      {
        sampleValue = value;
        RaisePropertyChanged("SampleValue");
      }
    }

    public bool IsRequired
    {
      get { return isRequired; }
      set
      {
        isRequired = value;
        RaisePropertyChanged("IsRequired");
      }
    }

    public bool IsValidationError
    {
      get { return isValidationError; }
      set
      {
        isValidationError = value;
        RaisePropertyChanged("IsValidationError");
      }
    }

    public bool IsError
    {
      // Needs no CSV data, only the chosen column, so it can be checked before any sample is read.
      get { return IsRequired && ( (TargetProperty == null) || (TargetProperty.Order == -1) ); }
    }

    public CsvCachedReader CsvReader { get; set; }

    public IMapper Mapper { get; set; }

    public Type Type { get; set; }

    internal void UpdateSampleValue()
    {
      // Cleared first so a previous error never stays on a mapping that is now unmapped.
      IsValidationError = false;

      if ( (CsvReader == null) || (TargetProperty == null) || (TargetProperty.Order == -1) )
      {
        SampleValue = null;
        return;
      }

      SampleValue = CsvReader.GetColumnValue(TargetProperty.Order);

      if (Type != null)
      {
        object value;
        // Example: an empty sample that fails conversion is an error only when IsRequired is true.
        IsValidationError = !SampleValue.Convert(Type, true, out value) && ( (SampleValue.Length > 0) || IsRequired );
        // Only string results are shown back; other converted types keep the raw sample text.
        if (value is string)
          SampleValue = value as string;
      }
    }
  }
}
