/*
 * Adds INotifyDataErrorInfo to dialogs. ForseValidation runs the dialog's ValidateModel and stores
 * the result, then calls UpdateCommands so commands can follow the new state. Only the first
 * validation error is kept, both as ErrorMessage and as the single entry in the errors map keyed
 * by property name. ErrorsChanged is raised for every property that had an error before or has one
 * now, so bindings clear old messages as well as showing new ones.
 */
using FluentValidation.Results;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  public abstract class DialogWithValidationViewModelBase<TRequest, TResponse> : 
    DialogViewModelBase<TRequest, TResponse>, 
    INotifyDataErrorInfo where TResponse : class
  {
    private string errorMessage;
    private bool hasError;
    private readonly IValidation validation;
    /// <summary>
    /// Maps a property name to its error messages; it is replaced, not edited, on each validation.
    /// </summary>
    protected Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

    public DialogWithValidationViewModelBase(
      IMvxNavigationService navigationService,
      ILocalization localization, 
      IValidation validation,
      IAppWaitStateManager appWaitStateManager)
      : base(navigationService, localization, appWaitStateManager)
    {
      this.validation = validation;
    }
    
    public bool HasErrors
    {
      get { return hasError; }
      set
      {
        hasError = value;
        RaisePropertyChanged("HasErrors");
      }
    }

    public string ErrorMessage
    {
      get { return errorMessage; }
      set
      {
        errorMessage = value;
        RaisePropertyChanged("ErrorMessage");
      }
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public IEnumerable GetErrors(string propertyName)
    {
      // Null or empty names and properties without errors give an empty sequence, never null.
      if (string.IsNullOrEmpty(propertyName))
        return Enumerable.Empty<string>();

      if (!errors.TryGetValue(propertyName, out var rule))
        return Enumerable.Empty<string>();

      var outstr = rule;
      return outstr;
    }

    protected abstract ValidationResult ValidateModel(IValidation validation);

    protected virtual void ForseValidation()
    {
      var res = ValidateModel(validation);

      ProcessValidationResult(res);

      UpdateCommands();
    }

    protected virtual void ProcessValidationResult(ValidationResult result)
    {
      // The old keys are captured before the map is replaced, so properties whose errors were
      // cleared are still notified.
      var oldErrorsProperties = new HashSet<string>(errors.Keys);
      if (!result.IsValid)
      {
        // Only the first error is used, even when the result holds several.
        ErrorMessage = result.Errors[0].ErrorMessage;
        errors = new Dictionary<string, List<string>>
        {
          {result.Errors[0].PropertyName, new List<string> {ErrorMessage}}
        };
        // Adds the new error's property to the notify set unless it already had an error.
        foreach (var key in errors.Keys)
        {
          if (!oldErrorsProperties.Contains(key))
          {
            oldErrorsProperties.Add(key);
          }
        }
      }
      else
      {
        errors = new Dictionary<string, List<string>>();
        ErrorMessage = null;
      }

      // Set after the map is replaced, so listeners reacting to HasErrors see the new errors.
      HasErrors = !result.IsValid;

      if (ErrorsChanged != null)
      {
        foreach (var propertyName in oldErrorsProperties)
        {
          ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
      }      
    }
  }
}
