using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.SecureStrings;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
	/// <summary>
	/// Creates an RDP connection (CreateRdpSecretDialogView); shaped as its SSH twin <see cref="CreateSshSecretDialogViewModel"/>.
	/// </summary>
	public class CreateRdpSecretDialogViewModel : RepositoryEntityDialogViewModel<RdpSecretRequest, RdpSecretResponse>
	{
		protected RdpSecret Secret;
		protected readonly IMapper mapper;
		private string connectionName = "";
		private string computerName = "";
		private string port = "";
		private string domain = "";
		private DesktopSize selectedDesktopSize;
		private ColorDepth selectedColorDepth;
		private AudioResources audio;
		private WindowsShortcutsMode shortcutsMode;
		private int customWidth;
		private int customHeight;
		private bool isAutoExpand;
		private bool runAsAdmin;
		private bool isLocalClipboardEnabled;
		private bool isLocalDrivesEnabled;
		private bool isLocalSmartCardsEnabled;
		private bool isWebAuthnRedirectionEnabled;
		private bool isLocalPrinterEnabled;
		private bool isRecordAudio;
		private bool remapMacShortcutsToWindows;

		public CreateRdpSecretDialogViewModel(
			IMvxNavigationService navigationService,
			ILocalization localization,
			IValidation validation, IMapper mapper,
			IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings) : base(
			navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
		{
			this.mapper = mapper;
			SaveCommand = new MvxCommand(SaveAction, CanSave);
			CancelCommand = new MvxCommand(CancelAction);
		}

		public IMvxCommand SaveCommand { get; private set; }

		public IMvxCommand CancelCommand { get; private set; }

		public override void Prepare(RdpSecretRequest request)
		{
			base.Prepare(request);
			Secret = request.Secret;
			var secret = Edit ? Secret : request.UserSettings.RdpSettings;

			connectionName = secret.Name;
			computerName = secret.ComputerName;
			port = secret.Port;
			domain = secret.Domain;
			selectedDesktopSize = secret.DesktopSize;
			selectedColorDepth = secret.ColorDepth;
			audio = secret.Audio;
			shortcutsMode = secret.ShortcutsMode;
			customWidth = secret.CustomWidth;
			customHeight = secret.CustomHeight;
			isAutoExpand = secret.AutoExpand;
			runAsAdmin = secret.RunAsAdmin;
			isLocalClipboardEnabled = secret.IsLocalClipboardEnabled;
			isLocalDrivesEnabled = secret.IsLocalDrivesEnabled;
			isLocalSmartCardsEnabled = secret.IsLocalSmartCardsEnabled;
			isWebAuthnRedirectionEnabled = secret.IsWebAuthnRedirectionEnabled;
			isLocalPrinterEnabled = secret.IsLocalPrinterEnabled;
			isRecordAudio = secret.IsRecordAudio;
			remapMacShortcutsToWindows = secret.RemapMacShortcutsToWindows;
		}

		protected virtual bool Edit => false;

		protected virtual bool HasChanges => true;

		public string ConnectionName { get => connectionName; set { connectionName = value; RaisePropertyChanged(); } }

		public string ComputerName { get => computerName; set { computerName = value; RaisePropertyChanged(); } }

		public string Port { get => port; set { port = value; RaisePropertyChanged(); } }

		public string Domain { get => domain; set { domain = value; RaisePropertyChanged(); } }

		public IList<DesktopSize> DesktopSizes => DesktopSizeHelper.AllSizes;

		public DesktopSize SelectedDesktopSize { get => selectedDesktopSize; set { selectedDesktopSize = value; RaisePropertyChanged(); } }

		public int CustomWidth { get => customWidth; set { customWidth = value; RaisePropertyChanged(); } }

		public int CustomHeight { get => customHeight; set { customHeight = value; RaisePropertyChanged(); } }

		public IList<ColorDepth> ColorDepths => Enum.GetValues(typeof(ColorDepth)).Cast<ColorDepth>().ToList();

		public ColorDepth SelectedColorDepth { get => selectedColorDepth; set { selectedColorDepth = value; RaisePropertyChanged(); } }

		public IList<AudioResources> AudioResources => Enum.GetValues(typeof(AudioResources)).Cast<AudioResources>().ToList();

		public AudioResources Audio { get => audio; set { audio = value; RaisePropertyChanged(); } }

		public IList<WindowsShortcutsMode> ShortcutsModes => Enum.GetValues(typeof(WindowsShortcutsMode)).Cast<WindowsShortcutsMode>().ToList();

		public WindowsShortcutsMode ShortcutsMode { get => shortcutsMode; set { shortcutsMode = value; RaisePropertyChanged(); } }

		public bool IsAutoExpand { get => isAutoExpand; set { isAutoExpand = value; RaisePropertyChanged(); } }

		public bool RunAsAdmin { get => runAsAdmin; set { runAsAdmin = value; RaisePropertyChanged(); } }

		public bool IsLocalClipboardEnabled { get => isLocalClipboardEnabled; set { isLocalClipboardEnabled = value; RaisePropertyChanged(); } }

		public bool IsLocalDrivesEnabled { get => isLocalDrivesEnabled; set { isLocalDrivesEnabled = value; RaisePropertyChanged(); } }

		public bool IsLocalSmartCardsEnabled { get => isLocalSmartCardsEnabled; set { isLocalSmartCardsEnabled = value; RaisePropertyChanged(); } }

		public bool IsWebAuthnRedirectionEnabled { get => isWebAuthnRedirectionEnabled; set { isWebAuthnRedirectionEnabled = value; RaisePropertyChanged(); } }

		public bool IsLocalPrinterEnabled { get => isLocalPrinterEnabled; set { isLocalPrinterEnabled = value; RaisePropertyChanged(); } }

		public bool IsRecordAudio { get => isRecordAudio; set { isRecordAudio = value; RaisePropertyChanged(); } }

		public bool RemapMacShortcutsToWindows { get => remapMacShortcutsToWindows; set { remapMacShortcutsToWindows = value; RaisePropertyChanged(); } }

		private bool CanSave()
		{
			return !string.IsNullOrWhiteSpace(ConnectionName) && !string.IsNullOrWhiteSpace(ComputerName) &&
				CanSaveCredentials() && HasChanges;
		}

		private async void SaveAction()
		{
			ForseValidation();
			if (HasErrors)
				return;

			Secret.Credentials = GetCredentials();
			await FinishDialog(new RdpSecretResponse
			{
				Secret = Secret,
				Result = true,
			});
		}

		private async void CancelAction()
		{
			await FinishDialog(new RdpSecretResponse
			{
				Result = false,
			});
		}

		protected override void UpdateCommands()
		{
			if (Secret == null)
				return;

			Secret.Name = connectionName;
			Secret.ComputerName = computerName;
			Secret.Port = port;
			Secret.Domain = domain;
			Secret.UserName = UserName;
			Secret.Password = SecurePassword?.ToSecStr();
			Secret.DesktopSize = selectedDesktopSize;
			Secret.CustomWidth = customWidth;
			Secret.CustomHeight = customHeight;
			Secret.ColorDepth = selectedColorDepth;
			Secret.Audio = audio;
			Secret.ShortcutsMode = shortcutsMode;
			Secret.AutoExpand = isAutoExpand;
			Secret.RunAsAdmin = runAsAdmin;
			Secret.IsLocalClipboardEnabled = isLocalClipboardEnabled;
			Secret.IsLocalDrivesEnabled = isLocalDrivesEnabled;
			Secret.IsLocalSmartCardsEnabled = isLocalSmartCardsEnabled;
			Secret.IsWebAuthnRedirectionEnabled = isWebAuthnRedirectionEnabled;
			Secret.IsLocalPrinterEnabled = isLocalPrinterEnabled;
			Secret.IsRecordAudio = isRecordAudio;
			Secret.RemapMacShortcutsToWindows = remapMacShortcutsToWindows;

			base.UpdateCommands();
			SaveCommand.RaiseCanExecuteChanged();
		}

		protected override ValidationResult ValidateModel(IValidation validation)
		{
			return validation.Validate(Secret);
		}

		protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
		{
			UpdateCommands();
			return MvxInpcInterceptionResult.DoNothing;
		}

		protected override void CloseDialogAction()
		{
			CancelAction();
		}
	}
}
