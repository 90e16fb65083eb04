/*
 * Drives a dialog that edits SSH connection settings for one secret or for several at once.
 * Prepare maps the request's secrets into working SshSecret copies and wraps each editable setting
 * in a BulkValue tied to both the single and the multiple copies. Views bind to these BulkValues
 * and to container objects whose header falls back to a "keep different values" text when they
 * hold no value. Every property change runs through InterceptRaisePropertyChanged, which re-checks
 * whether Save may run. SaveAction validates host, port and passphrase in that order, writes the
 * BulkValues back, applies credentials, and finishes with the edited copies, while Cancel finishes
 * with a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Validation;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using Dratanor.ConnectionManager.SecureStrings;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class BulkEditSshSecretsDialogViewModel : BulkItemsDialogViewModel<SshSecretRequest, SshSecretResponse>
    {
        private string[] characterSets;
        private int[] fontSizes;
        /// <summary>
        /// Working copy of the request's single secret, or null when the request carried none.
        /// </summary>
        private SshSecret one;
        /// <summary>
        /// Working copies of the request's secrets; credential changes go to these whenever any
        /// exist.
        /// </summary>
        private List<SshSecret> many;
        private readonly IMapper mapper;
        /// <summary>
        /// Checks that a passphrase fits a private key file; SaveAction calls it before anything is
        /// written back.
        /// </summary>
        private readonly IPassphraseFitsPrivateKeyFile passphraseFitsPrivateKeyFile;
        private SecureString securePassphrase;
        private IntContainer selectedFontSizeContainer;
        private StringContainer selectedFontFamilyContainer;
        private StringContainer selectedCharacterSetContainer;
        public BulkEditSshSecretsDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            System.Func<IPassphraseFitsPrivateKeyFile> passphraseFitsPrivateKeyFile,
            IAppWaitStateManager appWaitStateManager,
            ILocalRepositoryContentManager localSecretManager,
            IAppSettings appSettings)
            : base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            // The factory is invoked once here, so the dialog keeps one validator instance for its
            // whole lifetime.
            this.passphraseFitsPrivateKeyFile = passphraseFitsPrivateKeyFile();
            // CanSave is re-queried whenever UpdateCommands raises RaiseCanExecuteChanged on this
            // command.
            SaveCommand = new MvxCommand(SaveAction, CanSave);
            CancelCommand = new MvxCommand(CloseDialogAction);
            this.mapper = mapper;
        }

        public override void Prepare(SshSecretRequest request)
        {
            base.Prepare(request);
            // The secrets are mapped into new SshSecret objects, and the BulkValues below read
            // from and write into these copies.
            one = request.Secret != null ? mapper.Map<SshSecret>(request.Secret) : null;
            // request.Secrets is enumerated without a null check, so it has to be a collection,
            // even an empty one.
            many = request.Secrets.Select(secret => mapper.Map<SshSecret>(secret)).ToList();
            SetCredentials(one?.Credentials, many.Select(secret => secret.Credentials).ToList());
            ComputerName = new BulkValue<SshSecret, string>(this, one, many, nameof(SshSecret.ComputerName));
            Port = new BulkValue<SshSecret, string>(this, one, many, nameof(SshSecret.Port), canBeNull: false);
            SelectedCharacterSet = new BulkValue<SshSecret, string>(this, one, many, nameof(SshSecret.CharacterSet), false, false, false);
            SelectedFont = new BulkValue<SshSecret, string>(this, one, many, nameof(SshSecret.Font), false, false, false);
            SelectedFontSize = new BulkValue<SshSecret, int?>(this, one, many, nameof(SshSecret.FontSize), canBeNull: false);
            PrivateKeyFile = new BulkValue<SshSecret, string>(this, one, many, nameof(SshSecret.PrivateKeyFile), true, false);
            Passphrase = new BulkValue<SshSecret, SecStr>(this, one, many, nameof(SshSecret.Passphrase), true, false, true, true);
            SetPassphraseCommand = new MvxCommand<SecureString>(SetPassphraseAction);
            // Lists the display name of every encoding that Encoding.GetEncodings returns, sorted
            // alphabetically for the character-set picker.
            CharacterSets = Encoding.GetEncodings().Select(e => e.DisplayName).OrderBy(name => name).ToArray();
            var maxFontSize = 72;
            // Assigning through the property sets the fontSizes field, so the loop below fills the
            // same array, giving the sizes 1 to 72.
            FontSizes = new int[maxFontSize];
            for (var i = 0; i < maxFontSize; i++)
            {
                fontSizes[i] = i + 1;
            }

            // The container lists are built only when IsMacApp is false; on the Mac app the
            // container properties stay null.
            if (appSettings.IsMacApp == false)
            {
                InitializeLists();
            }
        }

        /// <summary>
        /// Counts the working copies in many, so it is 0 when only the single secret was given.
        /// </summary>
        public int ConnectionsCount => many.Count;
        public IMvxCommand SaveCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand<SecureString> SetPassphraseCommand { get; private set; }
        public BulkValue<SshSecret, string> ComputerName { get; private set; }
        public BulkValue<SshSecret, string> Port { get; private set; }
        public BulkValue<SshSecret, string> SelectedCharacterSet { get; private set; }
        public BulkValue<SshSecret, string> SelectedFont { get; private set; }
        public BulkValue<SshSecret, int?> SelectedFontSize { get; private set; }
        public BulkValue<SshSecret, string> PrivateKeyFile { get; private set; }
        public BulkValue<SshSecret, SecStr> Passphrase { get; private set; }
        public bool CanEditPrivateKey { get; set; }

        public IList<IntContainer> FontSizeContainers { get; private set; }
        public IList<StringContainer> CharacterSetContainers { get; private set; }
        public MvxObservableCollection<StringContainer> FontFamilyContainers { get; set; }

        public IntContainer SelectedFontSizeContainer
        {
            get => selectedFontSizeContainer;
            set
            {
                selectedFontSizeContainer = value;
                // Writes the picked size back into the bulk value, and a null Field writes null.
                SelectedFontSize.Value = selectedFontSizeContainer?.Field;
                RaisePropertyChanged(nameof(SelectedFontSizeContainer));
            }
        }

        public StringContainer SelectedFontFamilyContainer
        {
            get => selectedFontFamilyContainer;
            set
            {
                selectedFontFamilyContainer = value;
                // The selected family's text becomes the Font bulk value, or null if nothing is
                // selected.
                SelectedFont.Value = selectedFontFamilyContainer?.Field;
                RaisePropertyChanged(nameof(SelectedFontFamilyContainer));
            }
        }

        public StringContainer SelectedCharacterSetContainer
        {
            get => selectedCharacterSetContainer;
            set
            {
                selectedCharacterSetContainer = value;
                SelectedCharacterSet.Value = selectedCharacterSetContainer?.Field;
                RaisePropertyChanged(nameof(SelectedCharacterSetContainer));
            }
        }

        public string PassphraseValue
        {
            get => "";
            // A plain-text passphrase is turned into a SecureString and sent through the
            // SecurePassphrase setter, which updates the Passphrase bulk value.
            set => SecurePassphrase = value.ToSecureString();
        }

        public SecureString SecurePassphrase
        {
            get => securePassphrase;
            set
            {
                securePassphrase = value;
                // Passes the SecureString through NetworkCredential.SecurePassword and converts it
                // to the SecStr type the bulk value holds.
                Passphrase.Value = new NetworkCredential(string.Empty, securePassphrase).SecurePassword.ToSecStr();
                // Raising the change goes through InterceptRaisePropertyChanged, so the Save
                // command's enabled state is re-checked.
                RaisePropertyChanged(nameof(PassphraseValue));
            }
        }

        public string[] CharacterSets
        {
            get => characterSets;
            set
            {
                characterSets = value;
                RaisePropertyChanged(nameof(CharacterSets));
            }
        }

        public int[] FontSizes
        {
            get => fontSizes;
            set
            {
                fontSizes = value;
                RaisePropertyChanged(nameof(FontSizes));
            }
        }

        /// <summary>
        /// Builds the picker lists and preselects the entries that match the current values. Each
        /// selection assignment also writes back into its bulk value, so with no match the value
        /// becomes null.
        /// </summary>
        private void InitializeLists()
        {
            FontSizeContainers = new List<IntContainer>();
            CharacterSetContainers = new List<StringContainer>();
            FontFamilyContainers = new MvxObservableCollection<StringContainer>();
            FontFamilyContainers.CollectionChanged += FontFamilyContainers_CollectionChanged;
            CharacterSets.ToList().ForEach(i => CharacterSetContainers.Add(new StringContainer(i)));
            // Matching is by exact string equality against the current character-set value; a null
            // value finds no container because none is built from null.
            SelectedCharacterSetContainer = CharacterSetContainers.FirstOrDefault(d => d.Field == SelectedCharacterSet.Value);

            FontSizes.ToList().ForEach(c => FontSizeContainers.Add(new IntContainer(c)));
            // For example, a shared FontSize of 12 selects the container holding 12, and a null
            // size leaves the selection null.
            SelectedFontSizeContainer = FontSizeContainers.FirstOrDefault(c => c.Field == SelectedFontSize.Value);
        }

        /// <summary>
        /// The font family list starts empty, so each time entries are added or removed the
        /// selection is matched again against the current Font value.
        /// </summary>
        private void FontFamilyContainers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SelectedFontFamilyContainer = FontFamilyContainers.FirstOrDefault(f => f.Field == SelectedFont.Value);
        }

        private void SetPassphraseAction(SecureString securePassphrase)
        {
            SecurePassphrase = securePassphrase;
        }

        /// <summary>
        /// A false Result tells the caller to discard the edits; the working copies are not
        /// returned.
        /// </summary>
        protected override async void CloseDialogAction()
        {
            await FinishDialog(new SshSecretResponse { Result = false });
        }

        /// <summary>
        /// Without private-key editing, any change to host, port, character set, font, font size or
        /// credentials enables Save. With it, key file and passphrase changes also count, but a
        /// non-empty passphrase needs a non-blank key file: passphrase set and key file blank
        /// disables Save.
        /// </summary>
        private bool CanSave()
        {
            var hasBasicChanges = ComputerName.HasChanges || Port.HasChanges || SelectedCharacterSet.HasChanges || SelectedFont.HasChanges || SelectedFontSize.HasChanges || CredentialsHasChanges;
            if (CanEditPrivateKey)
            {
                return (hasBasicChanges || PrivateKeyFile.HasChanges || Passphrase.HasChanges) && (Passphrase.Value.IsNullOrEmpty() || !string.IsNullOrWhiteSpace(PrivateKeyFile.Value));
            }

            return hasBasicChanges;
        }

        private async void SaveAction()
        {
            // A null host skips the format check, so only a value that is present is validated.
            if (ComputerName.Value != null && !RegexValidations.IsValidHostName(ComputerName.Value))
            {
                // Only the first failing check is recorded, because each branch replaces errors
                // with a dictionary holding that one message.
                errors = new Dictionary<string, List<string>>
                {
                    [nameof(SshSecret.ComputerName)] = new List<string> { localization.GetValidationText($"{nameof(RdpSecret)}_Host_IncorrectFormat").Replace("{PropertyName}", "Computer Name") }
                };
            }
            else if (Port.Value != null && !RegexValidations.PortRegExpression.Matches(Port.Value).Any())
            {
                errors = new Dictionary<string, List<string>>
                {
                    [nameof(SshSecret.Port)] = new List<string> { localization.GetValidationText($"{nameof(RdpSecret)}_{nameof(RdpSecret.Port)}_IncorrectFormat").Replace("{PropertyName}", "Port") }
                };
            }
            else if (!passphraseFitsPrivateKeyFile.Validate(PrivateKeyFile.Value, Passphrase.Value))
            {
                errors = new Dictionary<string, List<string>>
                {
                    [nameof(SshSecret.Passphrase)] = new List<string> { localization.GetValidationText($"Validation_PassphraseNotFits") }
                };
            }
            else
            {
                errors = null;
            }

            HasErrors = errors != null;
            // The first message of the first entry is shown; with one entry per branch this is the
            // message of the failing check.
            ErrorMessage = HasErrors ? errors.Values.First()[0] : null;

            if (HasErrors)
            {
                return;
            }

            // The base Save runs before the per-field saves, and key file and passphrase are
            // written back only when private-key editing is enabled.
            Save();
            ComputerName.Save();
            Port.Save();
            SelectedCharacterSet.Save();
            SelectedFont.Save();
            SelectedFontSize.Save();
            if (CanEditPrivateKey)
            {
                PrivateKeyFile.Save();
                Passphrase.Save();
            }

            if (CredentialsHasChanges)
            {
                // Credentials go to every secret in many when there is no single secret or many
                // has entries; only a single-secret request with an empty list updates one. For
                // example, one set and many empty updates one alone.
                if (one == null || many.Any())
                {
                    foreach (var secret in many)
                    {
                        secret.Credentials = GetCredentials(secret.Credentials);
                    }
                }
                else
                {
                    one.Credentials = GetCredentials(one.Credentials);
                }
            }

            // Returns both the single copy and the list, so the caller gets whichever form it
            // sent.
            await FinishDialog(new SshSecretResponse { Result = true, Secret = one, Secrets = many });
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            // Refreshes command state on every property change, which is how Save's enabled state
            // follows the bulk values; the change itself still goes ahead.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        protected override FluentValidation.Results.ValidationResult ValidateModel(IValidation validation)
        {
            // Only the single working copy is validated; the entries in many are not passed to the
            // validator.
            return validation.Validate(one);
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    public class EnumContainer<T> where T : struct, IConvertible
    {
        /// <summary>
        /// Resolved from the IoC container when the type is first used, so ILocalization must be
        /// registered before any container is created.
        /// </summary>
        private static readonly ILocalization localization = MvvmCross.Mvx.IoCProvider.GetSingleton<ILocalization>();
        private MvvmCross.Localization.IMvxLanguageBinder textSource;
        private IEnumLocalization<T> enumLocalization = localization.GetEnumLocalization<T>();

        public EnumContainer(T? type)
        {
            Field = type;
            // Takes the fallback text from the text source of BulkEditFoldersDialogViewModel,
            // which is why all three container types share one resource key.
            textSource = localization.GetTextSource(typeof(BulkEditFoldersDialogViewModel));
        }

        public T? Field { get; set; }
        public string Header
        {
            get
            {
                if (Field.HasValue)
                {
                    return enumLocalization.ValueToLocalizedString(Field.Value);
                }
                else
                {
                    // A null Field stands for secrets whose values differ, shown as the localized
                    // keep-different-values text.
                    return textSource.GetText("TextBlock_KeepDifferentValues");
                }
            }
        }

        public override string ToString()
        {
            return Header;
        }
    }

    public class IntContainer
    {
        private static readonly ILocalization localization = MvvmCross.Mvx.IoCProvider.GetSingleton<ILocalization>();
        private MvvmCross.Localization.IMvxLanguageBinder textSource;

        public IntContainer(int? type)
        {
            Field = type;
            textSource = localization.GetTextSource(typeof(BulkEditFoldersDialogViewModel));
        }

        public int? Field { get; set; }
        public string Header
        {
            get
            {
                if (Field.HasValue)
                {
                    // For example, 12 shows as "12", and null falls through to the
                    // keep-different-values text.
                    return Field.ToString();
                }
                else
                {
                    return textSource.GetText("TextBlock_KeepDifferentValues");
                }
            }
        }

        public override string ToString()
        {
            return Header;
        }
    }

    public class StringContainer
    {
        private static readonly ILocalization localization = MvvmCross.Mvx.IoCProvider.GetSingleton<ILocalization>();
        private MvvmCross.Localization.IMvxLanguageBinder textSource;

        public StringContainer(string type)
        {
            Field = type;
            textSource = localization.GetTextSource(typeof(BulkEditFoldersDialogViewModel));
        }

        public string Field { get; set; }
        public string Header
        {
            get
            {
                // Both null and empty strings count as no value here, so an empty font or
                // character set shows the keep-different-values text.
                if (!string.IsNullOrEmpty(Field))
                {
                    return Field;
                }
                else
                {
                    return textSource.GetText("TextBlock_KeepDifferentValues");
                }
            }
        }

        public override string ToString()
        {
            // Returning Header lets controls that display items through ToString show the same
            // text as bound headers.
            return Header;
        }
    }
}
