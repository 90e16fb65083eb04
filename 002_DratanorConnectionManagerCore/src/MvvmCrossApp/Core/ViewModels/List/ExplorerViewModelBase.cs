using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading;
using AutoMapper;
using DryIoc;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Globalization;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
// using Dratanor.ConnectionManager.Core.ViewModels.Dialogs; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecretServer.Models.Checkout;
// using Dratanor.ConnectionManager.SecretServer.Models.Folder; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer.Models.SecretAccess;
// using Dratanor.ConnectionManager.SecretServer.Models.Secrets; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer.Models.SmallSecrets;
using Dratanor.ConnectionManager.SecretServer.Models.SmallSecrets.SshBrokering;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Messages;
// using Dratanor.ConnectionManager.Common.Security.SecureStrings; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Common.Utils.Comparers;
using Dratanor.ConnectionManager.LocalStorage;
// using Dratanor.ConnectionManager.Common.Constants.ConnectionManager; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.Accessibility;
using Dratanor.ConnectionManager.Core.ViewModels.Export;
using Dratanor.ConnectionManager.Core.ViewModels.Import;
// using Dratanor.ConnectionManager.Core.ViewModels.Navigation.Constants; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.Core.ViewModels.Navigation.SshBroker;
using Dratanor.ConnectionManager.SecretServer.Models.MultiRename;
// using Dratanor.ConnectionManager.SecretServer.Models.Secrets.SshBroker; (no part holds it; a namespace of this name would hide another one or a type the file names)

namespace Dratanor.ConnectionManager.Core.ViewModels
{
	public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
	{
		
		protected const int PageSize = 30;
		protected const int GetAllItemsPageSize = 1000;
		protected const string DefaultSortColumn = "Name";
		protected const ListSortDirection DefaultSortDirection = ListSortDirection.Ascending;
		protected readonly ILogger<ExplorerViewModelBase> log;
		protected readonly IMvxMessenger messenger;
		readonly ILocalization localization;
		readonly ISessionManager sessionManager;
		protected readonly IMvxNavigationService navigationService;
		protected readonly ISecretServerSecretManager secretManager;
		protected readonly IAppWaitStateManager appWaitStateManager;
		protected readonly IErrorProcessingManager errorProcessingManager;
		protected readonly IFavoriteSecretsProvider favoriteSecretsProvider;
		public readonly ISecretsGridMetadataProvider MetadataProvider;
		protected readonly ICopyPasteManager copyPasteManager;
		protected readonly IResolverContext scope;
		protected readonly ISecretRepositoriesProvider repositoriesProvider;
		readonly ISecretGroupManager secretGroupManager;
		protected bool isLoading;
		protected bool needToSelectLoadingItems;
		protected bool ignoreSelection;
		ToolbarCommandsVisibility commandsVisibility;
		SelectionState selectionState;
		int selectedItemsCount;
		protected IMapper mapper;
		protected string sortColumn;
		IAppSettings appSettings;
		protected ExplorerContentType contentType = ExplorerContentType.Default;
		protected volatile int itemClickFlag;
		protected volatile int folderClickFlag;
		protected bool checkedoutByAnotherUser;
		public bool HasMenu { get; set; }
		protected ListSortDirection sortDirection;
		protected string textForFiltering = "";
		protected volatile int folderSelectedFlag;
		protected RepositoryEntityViewModel selectedItem;
		MvxObservableCollection<RepositoryEntityViewModel> folderParents;

		protected MvxObservableCollection<RepositoryEntityViewModel> content;

		protected static CancellationTokenSource checkoutTokenSource;
		protected static string checkoutRepositoryId;
		protected List<RepositoryEntityViewModel> selectedItems;
		int itemsCount;
		bool isFirstLoadingSecret;

		#region SecretServer messages

		readonly MvxSubscriptionToken secretServerNetworkErrorMessage;
		readonly MvxSubscriptionToken checkoutTimerUpdatedMessage;

		#endregion

		public ExplorerViewModelBase(
			IMvxNavigationService navigationService,
			ISecretServerSecretManager secretManager,
			ISecretsGridMetadataProvider gridMetadataProvider,
			ISessionManager sessionManager,
			IFavoriteSecretsProvider favoriteSecretsProvider,
			IExportImportLocalStorage exportImportLocalStorage,
			IMvxMessenger messenger,
			IMapper mapper,
			IAppWaitStateManager appWaitStateManager,
			IErrorProcessingManager errorProcessingManager,
			ILocalization localization,
			ILogger<ExplorerViewModelBase> log,
			ICopyPasteManager copyPasteManager,
			IAppSettings appSettings,
			IResolverContext scope,
			ISecretRepositoriesProvider repositoriesProvider,
			ISecretGroupManager secretGroupManager)
		{
			this.log = log;
			this.mapper = mapper;
			this.messenger = messenger;
			this.appSettings = appSettings;
			this.sortColumn = DefaultSortColumn;
			this.localization = localization;
			this.secretManager = secretManager;
			this.sessionManager = sessionManager;
			this.sortDirection = DefaultSortDirection;
			this.navigationService = navigationService;
			this.appWaitStateManager = appWaitStateManager;
			this.errorProcessingManager = errorProcessingManager;
			this.favoriteSecretsProvider = favoriteSecretsProvider;
			ExportImportLocalStorage = exportImportLocalStorage;
			this.copyPasteManager = copyPasteManager;
			MetadataProvider = gridMetadataProvider;
			this.scope = scope;
			this.repositoriesProvider = repositoriesProvider;
			this.secretGroupManager = secretGroupManager;
			this.LoadMoreCommand =
				new MvxCommand(LoadMoreAction);

			this.MultiRemoveFavoriteCommand = new MvxCommand<RepositoryEntityViewModel>(RemoveFavoriteAction, _ => CanUnfavorite);

			this.MultiAddFavoriteCommand = new MvxCommand<RepositoryEntityViewModel>(AddFavoriteAction, _ => CanFavorite);

			this.ItemSelectedCommand =
				new MvxCommand<RepositoryEntityViewModel>(ItemSelectedAction);

			this.SetSortingCommand =
				new MvxCommand<UpdateModelSortingRequest>(SetSortingAction);

			this.FilterChangedCommand =
				new MvxCommand<string>(FilterChangedAction);

			this.AddFavoriteCommand =
				new MvxCommand<RepositoryEntityViewModel>(AddFavoriteAction);

			this.RemoveFavoriteCommand =
				new MvxCommand<RepositoryEntityViewModel>(RemoveFavoriteAction);

			this.ReloadRepositoryFolderCommand =
				new MvxCommand(ReloadRepositoryFolderAction);

			this.RefreshCommand =
				new MvxCommand(RefreshAction);

			this.ConnectCommand =
				new MvxCommand(ConnectAction, CanConnect);

			this.FolderDoubleClickCommand =
				new MvxAsyncCommand(FolderDoubleClickAction);

			this.LaunchSecretCommand =
				new MvxCommand<SecretLauncher>(LaunchSecretAction);

			this.DeleteSelectedItemCommand =
				new MvxCommand(DeleteSelectedItemAction,
					() => CanCopy);

			this.EditSelectedItemCommand =
				new MvxCommand(EditItemsAction, CanEdit);

			this.CancelSecretAccessRequestCommand =
				new MvxCommand(CancelSecretAccessRequestAction, CanCancelSecretAccessRequest);

			this.ExportSelectedItemCommand =
				new MvxCommand(ExportSelectedItemAction, () => CanCopy);

			this.ImportFromJsonCommand = new MvxCommand(
				() => ImportFromFile(ImportFileType.Json),
				CanImportToSelected);

			this.ImportFromCsvCommand = new MvxCommand(
				() => ImportFromFile(ImportFileType.Csv),
				CanImportToSelected);

			this.ImportFromRdpCommand = new MvxCommand(
				() => ImportFromFile(ImportFileType.Rdp),
				CanImportToSelected);
			
			this.ImportFromRdcManCommand = new MvxCommand(
				() => ImportFromFile(ImportFileType.Rdcman),
				CanImportToSelected);
			
			this.ImportFromDevolutionsCommand = new MvxCommand(
				() => ImportFromFile(ImportFileType.Devolutions),
				CanImportToSelected);

			this.UnlockSecretCommand =
				new MvxCommand(UnlockSecretAction);

			this.CheckinCommand = new MvxCommand(async () =>
					{
#if CORE_OTHER_VERSION // written against another version (remote passwords view, check-in dialog and timer); this version checks the selected secret in
						if (SecretViewsMode == SecretViewsMode.RemotePassword)
						{
							await CheckinRemotePasswordsAsync();
						}
						else
						{
							checkoutTokenSource?.Cancel();

							CheckinEntity checkinValues = (await CheckinDialogAction());

							if (checkinValues != null)
							{
								await CheckinAsync(checkinValues);

								if (checkoutTokenSource != null)
								{
									if (checkoutTokenSource.Token is { CanBeCanceled: true, IsCancellationRequested: false })
									{
										try
										{
											await StartTimer();
										}
										catch (OperationCanceledException)
										{
										}
									}
								}
							}
						}
#else
						await CheckinSecretAction(false);
#endif
					},
					CanCheckinSecret);

			this.ExtendCheckoutCommand = new MvxCommand(
				ExtendCheckoutAction, CanCheckinSecret);

			this.CopyCommand = new MvxCommand(
				CopyAction, () => CanCopy);

			this.CutCommand = new MvxCommand(
				CutAction, () => CanCopy);

			this.PasteCommand = new MvxCommand(
				PasteAction, CanPaste);

			this.SetSelectedItemsCommand = new MvxCommand<List<RepositoryEntityViewModel>>(SetSelectedItemsAction);

			this.CreateSecretCommand =
				new MvxCommand(CreateSecretAction, () => this.InCurrentFolder ? this.CanRemoteModify : this.CanCreateSecret);
			
			CreateSecretInCurrentFolderCommand = new MvxCommand(CreateSecretInCurrentFolderAction, () => CanRemoteModify);

			CreateSshGroupCommand = new MvxCommand(CreateSshGroupAction, () => CanCreateSshGroup);

			this.RefreshSecretCommand =
				new MvxCommand(RefreshSecretAction);

			ChallengeMfaSecretCommand = new MvxAsyncCommand(ChallengeMfaSecretAction);

			HandleAccessSecretErrorCommand = new MvxCommand<AccessSecretError>(HandleAccessSecretErrorAction);

			this.UpdateCommandsInteraction = new MvxInteraction<UpdateCommandsRequest>();
			this.SelectItemInteraction = new MvxInteraction<RepositoryEntityViewModel>();

			secretServerNetworkErrorMessage =
				this.messenger.Subscribe<SecretServerNetworkErrorMessage>(SecretServerNetworkErrorAction);

			checkoutTimerUpdatedMessage =
				this.messenger.Subscribe<SecretServerSecretCheckoutTimerMessage>(
					OnCheckoutTimerMessage);
		}

		public bool CanEdit()
		{
			var selectedRepositoryId = ExportImportLocalStorage.LocalRepositoryId;

			var selectedItemType = selectedItems?.FirstOrDefault()?.Entity?.GetType();

			var isDetailsMode = selectedItem != null &&
								(ignoreSelection || selectedItems.IsNullOrEmpty());

			var canEditDetails = isDetailsMode &&
			                     selectedItem.RepositoryId != selectedRepositoryId &&
								 selectedItem is SecretViewModel { AccessSecretError: AccessSecretError.None };

			var canEditMultiSelect = isDetailsMode
				? selectedItem.RepositoryId == selectedRepositoryId
				: this.CanAdd && selectedItems != null &&
									 selectedItems.All(item =>
										 item.Entity.GetType() == selectedItemType &&
										 item.RepositoryId == selectedRepositoryId &&
										 (item is FolderViewModel ||
										 item is SecretViewModel secretViewModel && secretViewModel.AccessSecretError == AccessSecretError.None));

			return canEditDetails || canEditMultiSelect;
		}


		public bool CanCopy { get; set; }

		public bool CanOpen { get; set; }

		public bool CanImport { get; set; }

		public bool CanCreate { get; set; }

		public virtual bool CanAdd => false;

		public bool CanFavorite { get; set; }

		public bool CanUnfavorite { get; set; }

		public bool CanCreateSecret { get; set; }

		public bool CanCreateSshGroup { get; set; }
		
		public FolderViewModel Folder { get; set; }

		public virtual bool CanLocalModify => true;

		public virtual bool CanRemoteModify => false;

		public virtual RepositoryViewModel Repository
		{
			get => null;
			set { }
		}

		protected IRepositoryContentManager ContentManager => this.Repository?.ContentManager;

		public IExportImportLocalStorage ExportImportLocalStorage { get; set; }

		public IMvxCommand FilterChangedCommand { get; set; }

		public IMvxCommand ReloadRepositoryFolderCommand { get; private set; }

		public IMvxCommand RefreshCommand { get; private set; }

		public IMvxCommand ItemSelectedCommand { get; protected set; }
		public IMvxCommand ParentClickCommand { get; protected set; }
		public IMvxCommand FolderDoubleClickCommand { get; protected set; }
		public IMvxCommand EditSelectedItemCommand { get; protected set; }

		public IMvxCommand CreateFolderCommand { get; protected set; }

		public IMvxCommand DeleteSelectedItemCommand { get; protected set; }
		public IMvxCommand AddFavoriteCommand { get; protected set; }
		public IMvxCommand RemoveFavoriteCommand { get; protected set; }
		public IMvxCommand MultiAddFavoriteCommand { get; protected set; }
		public IMvxCommand MultiRemoveFavoriteCommand { get; protected set; }
		public IMvxCommand ConnectCommand { get; protected set; }
		public IMvxCommand CreateRdpSecretCommand { get; protected set; }
		public IMvxCommand CreateSshSecretCommand { get; protected set; }

		public IMvxCommand ExportSelectedItemCommand { get; protected set; }
		public IMvxCommand UnlockRepositoryCommand { get; protected set; }
		public IMvxCommand ConnectToRepositoryCommand { get; protected set; }

		public IMvxCommand LaunchSecretCommand { get; protected set; }
		public IMvxCommand LoadMoreCommand { get; protected set; }
		public IMvxCommand SetSortingCommand { get; protected set; }
		public IMvxCommand UnlockSecretCommand { get; protected set; }
		public IMvxCommand CancelSecretAccessRequestCommand { get; protected set; }
		public IMvxCommand CheckinCommand { get; protected set; }
		public IMvxCommand CheckoutCommand { get; protected set; }
		public IMvxCommand ExtendCheckoutCommand { get; protected set; }
		public IMvxCommand MoveToSelectedCommand { get; protected set; }
		public IMvxCommand DuplicateCommand { get; protected set; }
		public IMvxCommand CreateSecretInCurrentFolderCommand { get; protected set; }
		public IMvxCommand CreateSecretCommand { get; protected set; }
		public IMvxCommand ChallengeMfaSecretCommand { get; protected set; }
		public IMvxCommand<AccessSecretError> HandleAccessSecretErrorCommand { get; protected set; }
		public bool InCurrentFolder { get; set; }

		public IMvxCommand ImportFromJsonCommand { get; protected set; }
		public IMvxCommand ImportFromCsvCommand { get; protected set; }
		public IMvxCommand ImportFromRdpCommand { get; protected set; }
		public IMvxCommand ImportFromRdcManCommand { get; protected set; }
		public IMvxCommand ImportFromDevolutionsCommand { get; protected set; }
		public IMvxCommand CreateSshGroupCommand { get; protected set; }

		public IMvxCommand<List<RepositoryEntityViewModel>> SetSelectedItemsCommand { get; set; }
		public IMvxCommand RefreshSecretCommand { get; protected set; }

		public MvxInteraction<UpdateCommandsRequest> UpdateCommandsInteraction { get; protected set; }
		public MvxInteraction<RepositoryEntityViewModel> SelectItemInteraction { get; protected set; }

		public IMvxCommand CopyCommand { get; protected set; }
		public IMvxCommand CutCommand { get; protected set; }
		public IMvxCommand PasteCommand { get; protected set; }

		public override async void ViewAppearing()
		{
			await this.contentCalculatingTask;
		}

		public MvxObservableCollection<RepositoryEntityViewModel> FolderParents
		{
			get => folderParents;
			set
			{
				this.folderParents = value;
				this.RaisePropertyChanged(nameof(FolderParents));
			}
		}

		public MvxObservableCollection<RepositoryEntityViewModel> Content
		{
			get => content;
			set
			{
				this.content = value;
				this.RaisePropertyChanged(nameof(Content));
			}
		}

		public ExplorerContentType ContentType
		{
			get => contentType;
			set
			{
				this.contentType = value;
				this.RaisePropertyChanged(nameof(ContentType));
			}
		}

		public bool IgnoreSelection
		{
			get => ignoreSelection;
			set
			{
				ignoreSelection = value;
				UpdatePossibilities();
			}
		}

		public RepositoryEntityViewModel SelectedItem
		{
			get => selectedItem;
			set
			{
				if (selectedItem != value)
				{
					selectedItem = value;
					IgnoreSelection = true;
					this.RaisePropertyChanged(nameof(SelectedItem));
				}
			}
		}

		public List<RepositoryEntityViewModel> SelectedItems
		{
			get => selectedItems;
			set
			{
				ExceptedItems = null;
				selectedItems = value;
				
				IgnoreSelection = false;
				if (needToSelectLoadingItems)
				{
					var oldItems = content.Select(item => item.Id).ToList();

					if (selectedItems == null)
					{
						needToSelectLoadingItems = false;
					}
					else
					{
						var selected = selectedItems.Select(item => item.Id).ToList();
						ExceptedItems = oldItems.FindAll(x => !selected.Contains(x)).ToList();
						if (!this.appSettings.IsMacApp)
						{
							selectedItems?.ForEach(item => item.IsMultiSelected = true);
						}
					}
				}
				else if (!this.appSettings.IsMacApp && selectedItems == null)
				{
					content.ToList().ForEach(e => e.IsMultiSelected = false);
				}

				if (ItemsCount == content.Count)
				{
					needToSelectLoadingItems = false;
					ExceptedItems = null;
				}

				SelectedItemsCount = needToSelectLoadingItems
					? ItemsCount - (ExceptedItems != null ? ExceptedItems.Count : 0)
					: selectedItems != null
						? selectedItems.Count
						: 0;
				this.RaisePropertyChanged(nameof(SelectedItems));
			}
		}

		protected abstract Task FolderDoubleClick();
		protected abstract Task UpdateContent(bool clear = false);
		protected abstract Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request);

		protected abstract Task ReloadContentToShowEntity(SecretRepositoryEntity entity, bool clearSelection = true);
	}
}
