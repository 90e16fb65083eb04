/*
 * Asks the user for the value of a launcher prompt field, usually a computer name, and optionally
 * an AD site, then returns both to the caller. Prepare reads the request to fill the site list and
 * pick a default site. It also decides whether the field is read-only and builds a flat or grouped
 * list of suggested computers. ConnectCommand depends on CanConnect, which is refreshed on every
 * raised property change. On execution, Connect forces validation, and ValidateModel decides
 * whether the input must pass host validation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Converters;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class LauncherPromptFieldValueDialogViewModel : DialogWithValidationViewModelBase<LauncherPromptFieldValueRequest, LauncherPromptFieldValueResponse>
    {
        private bool isMultiValueField;
        private string computerName;
        private string fieldName;

        private bool iaAdSiteSelectionAllowed;
        private string selectedADSite;
        /// <summary>
        /// Holds the sites from the request so ConnectAction can map the selected name back to an
        /// Id. It stays null when the request had no sites.
        /// </summary>
        private IEnumerable<AdSite> adSites;

        public LauncherPromptFieldValueDialogViewModel(IMvxNavigationService navigationService,
            ILocalization localization,
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IValidation validation,
            IConfigurationManager configurationManager,
            IAppWaitStateManager appWaitStateManager) :
            base(navigationService,
                localization,
                validation,
                appWaitStateManager)
        {
            ConnectCommand = new MvxCommand(ConnectAction, CanConnect);
            CancelCommand = new MvxCommand(CancelAction);
        }

        public IMvxCommand ConnectCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }
        public bool IsReadOnly { get; set; }
        public bool RememberSiteVisible { get; set; }
        public bool RememberSiteValue { get; set; }

        public string ComputerName
        {
            get => computerName;
            set
            {
                computerName = value;
                RaisePropertyChanged(() => ComputerName);
                UpdateCommands();
            }
        }

        public bool IsAdSiteSelectionAllowed
        {
            get => iaAdSiteSelectionAllowed;
            set
            {
                iaAdSiteSelectionAllowed = value;
                RaisePropertyChanged(() => IsAdSiteSelectionAllowed);
            }
        }

        public bool IsMultiValueField
        {
            get => isMultiValueField;
            set
            {
                isMultiValueField = value;
                RaisePropertyChanged(() => IsMultiValueField);
            }
        }

        public string SelectedADSite
        {
            get => selectedADSite;
            set
            {
                selectedADSite = value;
                RaisePropertyChanged(() => SelectedADSite);
            }
        }

        public string FieldName
        {
            get => fieldName;
            set
            {
                fieldName = value;
                RaisePropertyChanged(() => FieldName);
            }
        }

        public MvxObservableCollection<CategorizedValueViewModel> Computers { get; set; }

        public MvxObservableCollection<string> ADSiteNames { get; set; }

        public override void Prepare(LauncherPromptFieldValueRequest request)
        {
            base.Prepare(request);

            // Multi-value mode needs both the request flag and at least one suggestion, plain or
            // categorized. With the flag set but no suggestions, the field behaves as a single
            // value.
            IsMultiValueField = request.IsMultiValueField &&
                                (request.Values.Length > 0 || request.CategorizedValues?.Length > 0);

            // Site handling runs only for a non-empty site list. Otherwise adSites stays null and
            // site selection stays off.
            if (request.ADSites?.Count() > 0)
            {
                ADSiteNames = new MvxObservableCollection<string>();
                adSites = request.ADSites;
                request.ADSites.ToList().ForEach((site) =>
                {
                    ADSiteNames.Add(site.Name);
                });
                
                IsAdSiteSelectionAllowed = true;
                
                if (request.SupportDefaultSite)
                {
                    RememberSiteVisible = true;

                    // A stored default site sets RememberSiteValue even when its Id matches no
                    // listed site. In that case no site is chosen here and the fallback below
                    // applies.
                    if (request.DefaultSite.HasValue)
                    {
                        RememberSiteValue = true;
                        var defaultADSite = request.ADSites.FirstOrDefault(x => x.Id == request.DefaultSite.Value);

                        if (defaultADSite != null)
                            SelectedADSite = defaultADSite.Name;
                    }
                }

                // Falls back to the first site's name when no default matched. For example, with
                // sites Alpha and Beta and no default, Alpha is selected.
                if (string.IsNullOrEmpty(SelectedADSite))
                {
                    SelectedADSite = request.ADSites.FirstOrDefault()?.Name;
                }
                
            }

            
            // A non-empty DefaultComputer fixes the value. The field becomes read-only, the name
            // is filled in, and no suggestion list or asterisk is built.
            IsReadOnly = !string.IsNullOrEmpty(request.DefaultComputer);
            FieldName = request.FieldName;

            if (IsReadOnly)
            {
                ComputerName = request.DefaultComputer;
                return;
            }

            // The asterisk is appended only for editable fields.
            FieldName = FieldName + "*";

            // Categorized values produce a two-level list. Uncategorized values come first, in
            // input order. Each distinct category string gets one upper-cased header node that
            // holds its values in input order, and the headers are sorted by that upper-cased
            // name. For example, A without a category, B in lab, C in dev and D in lab give A,
            // then DEV with C, then LAB with B and D.
            if (request.CategorizedValues?.Length > 0)
            {
                var computers = new List<CategorizedValueViewModel>();
                var categories = new Dictionary<string, CategorizedValueViewModel>();

                request.CategorizedValues.ToList().ForEach(computer =>
                {
                    if (string.IsNullOrEmpty(computer.Category))
                    {
                        computers.Add(new CategorizedValueViewModel
                        {
                            Name = computer.Value,
                            ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                        });
                    }
                    else
                    {
                        // The dictionary is keyed on the original category text, so lab and Lab
                        // make two separate headers that both display as LAB.
                        if (!categories.TryGetValue(computer.Category, out var category))
                        {
                            category = new CategorizedValueViewModel
                            {
                                Name = computer.Category.ToUpperInvariant(),
                                IsCategory = true,
                                ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                            };

                            categories[computer.Category] = category;
                        }

                        category.ChildValues.Add(new CategorizedValueViewModel
                        {
                            Name = computer.Value,
                            ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                        });
                    }
                });
    
                computers.AddRange(categories.Values.OrderBy(c => c.Name).ToList());
                Computers = new MvxObservableCollection<CategorizedValueViewModel>(computers);
            }
            else
            {
                Computers = new MvxObservableCollection<CategorizedValueViewModel>(request.Values.Select(v =>
                    new CategorizedValueViewModel
                    {
                        Name = v,
                        ChildValues = new MvxObservableCollection<CategorizedValueViewModel>()
                    }));
            }
        }

        /// <summary>
        /// Validation is forced on the current input before finishing, and any error leaves the
        /// dialog open.
        /// </summary>
        private async void ConnectAction()
        {
            ForseValidation();
            if (HasErrors)
                return;
            
            // SiteId is the Id of the first site whose name equals SelectedADSite. It is the
            // default value of the Id type if no name matches, and null when the request had no
            // sites.
            await FinishDialog(new LauncherPromptFieldValueResponse()
            {
                Value = ComputerName,
                RememberSite = RememberSiteValue,
                SiteId = adSites != null ? adSites.Where(s => s.Name == SelectedADSite).Select(s => s.Id).FirstOrDefault() : (int?)null,
                Result = true
            });
        }

        /// <summary>
        /// Requires a non-blank computer name and, when site selection is on, a non-empty selected
        /// site name.
        /// </summary>
        private bool CanConnect()
        {
            return !string.IsNullOrWhiteSpace(ComputerName) && (!IsAdSiteSelectionAllowed || !String.IsNullOrEmpty(SelectedADSite));
        }

        private async void CancelAction()
        {
            await FinishDialog(new LauncherPromptFieldValueResponse
            {
                Result = false
            });
        }

        /// <summary>
        /// Host validation is skipped when a multi-value field has any text, when the field name
        /// contains a backslash, or when the input is a well-formed absolute URI. Otherwise the
        /// Utills helpers split the input into host and port parts, and these are validated
        /// together as a Host.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation)
        {
            if (((IsMultiValueField && !string.IsNullOrEmpty(ComputerName)) || FieldName.Contains(@"\")) ||
                Uri.IsWellFormedUriString(ComputerName, UriKind.Absolute))
            {
                return new ValidationResult();
            }

            return validation.Validate(new Host
            {
                ComputerName = Utills.GetHostFromComputerName(ComputerName),
                Port = Utills.GetPortFromComputerName(ComputerName)
            });
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            ConnectCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Any raised property change, such as a new SelectedADSite, refreshes ConnectCommand,
        /// because CanConnect depends on the site as well as the name.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(
            PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>
        /// Closing the dialog counts as cancelling and returns Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelAction();
        }
    }
}
