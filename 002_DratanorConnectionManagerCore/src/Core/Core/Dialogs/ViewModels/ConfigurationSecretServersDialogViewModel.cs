/*
 * Presents the configured secret server repositories as a dialog list and reports back which
 * follow-up dialog the caller should open. Prepare loads the repositories, maps them to row view
 * models and fills SecretServers. Add, Edit and Close do not change anything here: each one
 * finishes the dialog with a ConfigurationSecretServerResponse whose flags and RepositoryId tell
 * the caller what to do next. Remove asks for confirmation, deletes through the configuration
 * manager and then drops the row. A messenger subscription also removes rows when a
 * RepositoryDeletedMessage arrives.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ConfigurationSecretServersDialogViewModel : DialogViewModelBase<DummyRequest, ConfigurationSecretServerResponse>
    {
        private readonly IMapper mapper;
        private readonly ISecretRepositoriesProvider secretRepositoriesProvider;
        private readonly IConfigurationManager configurationManager;
        /// <summary>
        /// Prepare replaces the whole collection rather than filling the existing one, so the
        /// setter raises a change notification for the binding.
        /// </summary>
        private MvxObservableCollection<SecretServerRepositoryViewModel> secretServers;
        /// <summary>
        /// The token is kept in a field because MvvmCross drops a messenger subscription once its
        /// token is garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken repositoryDeletedMessage;

        public MvxObservableCollection<SecretServerRepositoryViewModel> SecretServers
        {
            get => secretServers;
            set
            {
                secretServers = value;
                RaisePropertyChanged(() => SecretServers);
            }
        }

        public IMvxCommand CloseCommand { get; private set; }
        public IMvxCommand AddCommand { get; private set; }
        public IMvxCommand EditCommand { get; private set; }
        public IMvxCommand RemoveCommand { get; private set; }

        public ConfigurationSecretServersDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            ISecretRepositoriesProvider secretRepositoriesProvider, IMapper mapper, IConfigurationManager configurationManager,
            IAppWaitStateManager appWaitStateManager, IMvxMessenger messenger)
            : base(navigationService, localization, appWaitStateManager)
        {
            this.mapper = mapper;
            this.secretRepositoriesProvider = secretRepositoriesProvider;
            this.configurationManager = configurationManager;

            CloseCommand = new MvxCommand(CloseAction);
            AddCommand = new MvxCommand(AddAction);
            RemoveCommand = new MvxCommand<SecretServerRepositoryViewModel>(RemoveAction);
            EditCommand = new MvxCommand<SecretServerRepositoryViewModel>(EditAction);

            // The subscription is made on the main thread, so RepositoryDeletedAction can change
            // the bound collection directly.
            repositoryDeletedMessage = messenger.SubscribeOnMainThread<RepositoryDeletedMessage>(RepositoryDeletedAction);
        }

        public override void Prepare(DummyRequest request)
        {
            base.Prepare(request);

            // Only repositories of type SecretServer are loaded, and they are sorted by Name
            // before mapping, so the list shows them in name order.
            IEnumerable<SecretServerRepositoryViewModel> secrets = mapper.Map<IEnumerable<SecretServerRepositoryViewModel>>(secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer).OrderBy(x => x.Name));
            secrets.ToList().ForEach(m =>
            {
                // A non-blank PlatformUrl replaces Url for display. For example, Url "a" with
                // PlatformUrl "b" shows "b", and with PlatformUrl " " it keeps "a".
                m.Url = string.IsNullOrWhiteSpace(m.PlatformUrl) ? m.Url : m.PlatformUrl;
            });

            SecretServers = new MvxObservableCollection<SecretServerRepositoryViewModel>(secrets);
        }

        /// <summary>
        /// Sends the base class's close request through CloseAction, so dismissing the dialog
        /// reports OpenCreateSecretServerDialog = false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CloseAction();
        }

        private async void AddAction()
        {
            await FinishDialog(new ConfigurationSecretServerResponse { OpenCreateSecretServerDialog = true });
        }

        private async void EditAction(SecretServerRepositoryViewModel repositoryViewModel)
        {
            // Edit returns only the Id. The caller uses it to open the edit dialog for that
            // repository.
            await FinishDialog(new ConfigurationSecretServerResponse { OpenEditSecretServerDialog = true, RepositoryId = repositoryViewModel.Id });
        }

        private async void CloseAction()
        {
            await FinishDialog(new ConfigurationSecretServerResponse { OpenCreateSecretServerDialog = false });
        }

        private async void RemoveAction(SecretServerRepositoryViewModel repositoryViewModel)
        {
            // The confirmation message is built from the "delete_server_message" key and the
            // repository name.
            var request = new ConfirmationRequest("delete_server_message", repositoryViewModel.Name);
            var confirmationResponse = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request);

            // The navigation result is tested directly as the confirmation. If the user declines,
            // nothing is deleted.
            if (confirmationResponse)
            {
                // The delete is awaited before the row is removed, so the list changes only after
                // DeleteSecretServer completes.
                await configurationManager.DeleteSecretServer(repositoryViewModel.Id);
                SecretServers.Remove(repositoryViewModel);
            }
        }

        private void RepositoryDeletedAction(RepositoryDeletedMessage message)
        {
            // The lookup is by Id. If the row was already removed, for example by RemoveAction,
            // FirstOrDefault returns null and nothing happens.
            var repository = SecretServers.Where(r => r.Id == message.RepositoryId).FirstOrDefault();

            if (repository != null)
            {
                SecretServers.Remove(repository);
            }
        }
    }
}
