/*
 * Backs the dialog for creating an SSH secret, and serves as the base of the edit dialog. Prepare
 * fills the fields from the secret being edited or from the user's default SSH settings, and
 * builds the terminal-color values. Every raised property change goes through
 * InterceptRaisePropertyChanged to UpdateCommands. UpdateCommands copies the fields back into
 * Secret and refreshes the Save and AddTunnel commands, so Secret always mirrors the form. Save
 * validates the form, commits the container values and credentials, then returns the secret.
 * Cancel returns a result with no secret.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Text;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.SecureStrings;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
	public class CreateSshSecretDialogViewModel : RepositoryEntityDialogViewModel<SshSecretRequest, SshSecretResponse>, IValueContainer
	{
		private readonly IPassphraseFitsPrivateKeyFile passphraseFitsPrivateKeyFile;
		private readonly IValidation validation;
        const int maxFontSize = 72;
        /// <summary>
        /// Set while UpdateColor copies a preset into the four color values, so that UpdatePreset
        /// does not treat those writes as manual edits.
        /// </summary>
        bool updatingColors;
		/// <summary>
		/// The object that UpdateCommands writes into and that Save returns; it stays null until
		/// Prepare runs.
		/// </summary>
		protected SshSecret Secret;
		private string connectionName = "";
        private string computerName = "";
        private string port = "";
        private string selectedCharacterSet = "";
		private string selectedFont = "";
        private int selectedFontSize;
        protected readonly IMapper mapper;        
        private SecureString securePassphrase;
        private SshTerminalColors colors;
        private SshTerminalColors defaultColors;
		private MvxObservableCollection<SshTunnel> tunnels;
		private string privateKeyFile;
		private string localPort = "";
		private string destinationPort = "";
		private string destinationServer = "";
        private string tunnelsCount;
        /// <summary>
        /// Values reported through IValueContainer; CanSave checks them for changes and SaveAction
        /// saves each one.
        /// </summary>
        private List<IValue> container = new List<IValue>();

		public CreateSshSecretDialogViewModel(
			IMvxNavigationService navigationService,
			ILocalization localization,
			IValidation validation, IMapper mapper,
			Func<IPassphraseFitsPrivateKeyFile> passphraseFitsPrivateKeyFile,
			IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings) : base(
			navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
		{
			this.passphraseFitsPrivateKeyFile = passphraseFitsPrivateKeyFile();
            this.validation = validation;
            this.mapper = mapper;
            SaveCommand = new MvxCommand(SaveAction, CanSave);
			CancelCommand = new MvxCommand(CancelAction);
            AddTunnelCommand = new MvxCommand(AddTunnelAction, CanAddTunnel);
			RemoveTunnelCommand = new MvxCommand<SshTunnel>(RemoveTunnelAction);
            SetPassphraseCommand = new MvxCommand<SecureString>(SetPassphraseAction);
        }

        public IMvxCommand SaveCommand { get; private set; }

		public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand AddTunnelCommand { get; private set; }

        public IMvxCommand RemoveTunnelCommand { get; private set; }

        public IMvxCommand<SecureString> SetPassphraseCommand { get; private set; }

        
        public List<IValue> Container => container;

		public override void Prepare(SshSecretRequest request)
		{
			base.Prepare(request);
			Secret = request.Secret;
			// Editing starts from the stored secret; creating starts from the user's default SSH
			// settings, though the values are still written into request.Secret.
			var secret = Edit ? Secret : request.UserSettings.SshSettings;

            defaultColors = mapper.Map<SshTerminalColors>(request.UserSettings.SshSettings.TerminalColors);
            // Colors set on the secret being edited are used; in every other case the user's
            // default colors are used.
            colors = Edit && secret.TerminalColors != null ? secret.TerminalColors : defaultColors;
            // Display names of all encodings the runtime reports, sorted alphabetically, for the
            // character set picker.
            CharacterSets = Encoding.GetEncodings().Select(e => e.DisplayName).OrderBy(name => name).ToArray();
            // The callback refers to PresetColors and DefaultPresetColors, which are only assigned
            // below, so it must not run before Prepare finishes. Unchecking stores null, so the
            // secret falls back to the defaults.
            CustomColors = new Value<SshTerminalColors, bool>(this, nameof(CustomColors), Edit && secret.TerminalColors != null,
                v =>
                {
                    UpdateColor(PresetColors.Index = DefaultPresetColors.Index);
                    Secret.TerminalColors = v ? colors : null;
                });

            DefaultPresetColors = new ContainerValue<SshTerminalColors, string>(appSettings.IsMacApp, this, nameof(PresetColors), defaultColors, SshTerminalColors.PresetNames.ToList(), true);
            // Choosing a preset calls UpdateColor; editing any single color below calls
            // UpdatePreset, which moves the selection back to index 0.
            PresetColors = new ContainerValue<SshTerminalColors, string>(appSettings.IsMacApp, this, nameof(PresetColors), colors, SshTerminalColors.PresetNames.ToList(), true, UpdateColor);
            BackgroundColor = new Value<SshTerminalColors, string>(this, nameof(BackgroundColor), colors, UpdatePreset);
            ForegroundColor = new Value<SshTerminalColors, string>(this, nameof(ForegroundColor), colors, UpdatePreset);
            UnderlinedColor = new Value<SshTerminalColors, string>(this, nameof(UnderlinedColor), colors, UpdatePreset);
            BoldColor = new Value<SshTerminalColors, string>(this, nameof(BoldColor), colors, UpdatePreset);

            tunnels = new MvxObservableCollection<SshTunnel>(secret.Tunnels);
            securePassphrase = secret.Passphrase?.ToSecureString();
            selectedCharacterSet = secret.CharacterSet;
			privateKeyFile = secret.PrivateKeyFile;
            selectedFontSize = secret.FontSize;
			computerName = secret.ComputerName;
            // Holds the sizes 1 through 72, filled by the loop below.
            FontSizes = new int[maxFontSize];            
            connectionName = secret.Name;
            selectedFont = secret.Font;
            port = secret.Port;
            for (int i = 0; i < maxFontSize; i++)
                FontSizes[i] = i + 1;
            // The assigned value is ignored; the setter rebuilds the text from the tunnel count.
            TunnelsCount = null;
        }

        private void UpdatePreset(string value)
        {
            if (!updatingColors)
                PresetColors.Index = 0;
        }

        /// <summary>
        /// Index 0 means custom colors and leaves the values untouched. A positive index maps to
        /// Presets[index - 1], so index 3 loads Presets[2]. A negative index loads the user's
        /// default colors.
        /// </summary>
        private void UpdateColor(int value)
        {
            if (value != 0)
            {
                updatingColors = true;
                var line = value > 0 ? SshTerminalColors.Presets[value - 1] : defaultColors;
                BackgroundColor.V = line.BackgroundColor;
                ForegroundColor.V = line.ForegroundColor;
                UnderlinedColor.V = line.UnderlinedColor;
                BoldColor.V = line.BoldColor;
                updatingColors = false;
            }
        }


        /// <summary>
        /// Switches Prepare between create and edit behavior; the edit dialog overrides it to true.
        /// </summary>
        protected virtual bool Edit => false;

        /// <summary>
        /// Always true here, so creating only needs the required fields; the edit dialog compares
        /// against the original secret instead.
        /// </summary>
        protected virtual bool HasChanges => true;

        public string ConnectionName
        {
            get => connectionName;
            set { connectionName = value; RaisePropertyChanged(); }
        }

        public string ComputerName
        {
            get => computerName;
            set { computerName = value; RaisePropertyChanged(); }
        }

        public string Port
        {
            get => port;
            set { port = value; RaisePropertyChanged(); }
        }


        public string[] CharacterSets { get; private set; }

        public string SelectedCharacterSet
        {
            get => selectedCharacterSet;
            set { selectedCharacterSet = value; RaisePropertyChanged(); }
        }

        public string SelectedFont
        {
            get => selectedFont;
            set { selectedFont = value; RaisePropertyChanged(); }
        }

        public int[] FontSizes { get; private set; }

        public int SelectedFontSize
        {
            get => selectedFontSize;
            set { selectedFontSize = value; RaisePropertyChanged(); }
        }


        public Value<SshTerminalColors, bool> CustomColors { get; private set; }

        ContainerValue<SshTerminalColors, string> DefaultPresetColors { get; set; }

        public ContainerValue<SshTerminalColors, string> PresetColors { get; private set; }

        public Value<SshTerminalColors, string> BackgroundColor { get; private set; }

		public Value<SshTerminalColors, string> ForegroundColor { get; private set; }

		public Value<SshTerminalColors, string> BoldColor { get; private set; }

		public Value<SshTerminalColors, string> UnderlinedColor { get; private set; }

		public string PrivateKeyFile
        {
            get => privateKeyFile;
            set { privateKeyFile = value; RaisePropertyChanged(); }
        }

        public SecureString SecurePassphrase
        {
            get => securePassphrase;
            set { securePassphrase = value; RaisePropertyChanged(nameof(Passphrase)); }
        }

        /// <summary>
        /// The getter always returns an empty string, so a view bound to it never shows the
        /// passphrase; the setter stores it only as a SecureString.
        /// </summary>
        public string Passphrase
        {
            get => "";
            set => SecurePassphrase = value.ToSecureString();
        }

        public string TunnelsCount
        {
            get => tunnelsCount;
            set
            {
                // Setting the property, to any value, recomputes the label from the current list,
                // for example "2 " followed by the localized plural text, or the singular text
                // when exactly one tunnel exists.
                tunnelsCount = tunnels.Count + " " + (Tunnels.Count == 1 ? TextSource.GetText("Text_Item") : TextSource.GetText("Text_Items"));
                RaisePropertyChanged();
            }
        }

        public MvxObservableCollection<SshTunnel> Tunnels
        {
            get => tunnels;
            set { tunnels = value; RaisePropertyChanged(); }
        }

	    public string LocalPort
	    {
	        get => localPort;
	        set { localPort = value; RaisePropertyChanged(); }
	    }

	    public string DestinationServer
	    {
	        get => destinationServer;
	        set { destinationServer = value; RaisePropertyChanged(); }
	    }

	    public string DestinationPort
	    {
	        get => destinationPort;
	        set { destinationPort = value; RaisePropertyChanged(); }
	    }


        /// <summary>
        /// Save needs a name, a computer name, valid credentials, and some change. The change can
        /// come from a container value or from HasChanges. A non-empty passphrase also needs a
        /// private key file, so passphrase "abc" with no key file disables Save.
        /// </summary>
        private bool CanSave()
		{
			var hasChanges = false;
			foreach (var value in container)
				hasChanges |= value.HasChanges;
            var passphraseOk = securePassphrase == null || securePassphrase.Length == 0 || !string.IsNullOrWhiteSpace(PrivateKeyFile);
            return !string.IsNullOrWhiteSpace(ConnectionName) && !string.IsNullOrWhiteSpace(ComputerName) && 
                CanSaveCredentials() && passphraseOk && (hasChanges || HasChanges);
		}

		private async void SaveAction()
		{
			// Validation runs at save time as well, so errors in fields the user never touched
			// still stop the save.
			ForseValidation();
			if (HasErrors)
				return;

			foreach (var value in container)
				value.Save();

			// Credentials are read after the container values are saved, and just before the
			// dialog returns the secret.
			Secret.Credentials = GetCredentials();
			await FinishDialog(new SshSecretResponse
			{
				Secret = Secret,
				Result = true,
			});
		}

		private async void CancelAction()
		{
			await FinishDialog(new SshSecretResponse
			{
				Result = false,
			});
		}

		private bool CanAddTunnel()
		{
		    // Tunnel fields start as empty strings, so Length is safe until a binding assigns
		    // null.
		    return LocalPort.Length > 0 && DestinationPort.Length > 0 && DestinationServer.Length > 0;
		}

		private void AddTunnelAction()
		{
			var tunnel = new SshTunnel
			{
				DestinationPort = DestinationPort,
				LocalPort = LocalPort,
                DestinationServer = DestinationServer,
			};
		    var validationResult = validation.Validate(tunnel);
		    // A validation failure reports its first error. A valid tunnel already in the list
		    // reports the duplicate text. Only an empty message lets the tunnel be added.
		    ErrorMessage = validationResult.IsValid ? Tunnels.Contains(tunnel) ? localization.GetValidationText("SshTunnel_Exist") : "" : validationResult.Errors[0].ErrorMessage;
		    HasErrors = ErrorMessage.Length > 0;
		    if (!HasErrors)
		    {
		        Tunnels.Add(tunnel);
		        // Refreshes the tunnel count label after the list changes; the assigned null is
		        // ignored.
		        TunnelsCount = null;
            }
		}

		private void RemoveTunnelAction(SshTunnel tunnel)
		{
			Tunnels.Remove(tunnel);
            TunnelsCount = null;
        }

        private void SetPassphraseAction(SecureString securePassphrase)
		{
			SecurePassphrase = securePassphrase;		    
        }

		protected override void UpdateCommands()
		{
			// Property changes raised before Prepare assigns Secret are ignored here.
			if (Secret == null)
				return;
			
			Secret.Passphrase = securePassphrase?.ToSecStr();
			Secret.Password = SecurePassword?.ToSecStr();
			Secret.CharacterSet = selectedCharacterSet;
			Secret.PrivateKeyFile = privateKeyFile;
			Secret.FontSize = selectedFontSize;
			Secret.ComputerName = computerName;
			// Copied into a new list, so later changes to the observable collection reach the
			// secret only through the next UpdateCommands.
			Secret.Tunnels = tunnels.ToList();
			Secret.Name = connectionName;
			Secret.Font = selectedFont;
			Secret.UserName = UserName;
			Secret.Port = port;

			base.UpdateCommands();
			SaveCommand.RaiseCanExecuteChanged();
			AddTunnelCommand.RaiseCanExecuteChanged();
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            var result = validation.Validate(Secret);

            // The passphrase check runs only when the model rules pass, and it replaces the result
            // with one failure on Passphrase.
            if (result.IsValid && !passphraseFitsPrivateKeyFile.Validate(Secret.PrivateKeyFile, Secret.Passphrase))
                result = new ValidationResult(new List<ValidationFailure>
                { new ValidationFailure(nameof(Secret.Passphrase), localization.GetValidationText("Validation_PassphraseNotFits")) });

            return result;
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
		{
			// Every property change re-syncs Secret and re-evaluates the commands.
			UpdateCommands();
			return MvxInpcInterceptionResult.DoNothing;
		}

		protected override void CloseDialogAction()
		{
			// Closing the dialog any other way is handled as Cancel, returning a result with no
			// secret.
			CancelAction();
		}
	}
}
