using System.Reflection;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Validation;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.Tests.SecretServer;
using DryIoc;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>
    /// The user in front of Core's dialogs: the navigation prepares the dialog view model as MvvmCross does and answers it
    /// (a note for a checkout extension, a comment, connect, confirm or cancel).
    /// </summary>
    public class DialogUser : DispatchProxy
    {
        public List<Type> Shown { get; } = new List<Type>();

        public bool Cancel { get; set; }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IMvxNavigationService.Close))
                return Task.FromResult(true);

            var viewModel = (IMvxViewModel)args[0];
            Shown.Add(viewModel.GetType());
            viewModel.Prepare();
            viewModel.GetType().GetMethod(nameof(IMvxViewModel<object>.Prepare), new[] { args[1].GetType() }).Invoke(viewModel, new[] { args[1] });
            viewModel.Initialize().Wait();

            if (viewModel is EnterTextDialogViewModel enterText)
                enterText.Text = "maintenance window";
            if (viewModel is SecretCommentRequiredDialogViewModel comment)
                comment.Comment = "maintenance window";

            var command = Cancel ? "CancelCommand" : new[] { "SaveCommand", "SubmitCommand", "ConnectCommand" }.First(name => viewModel.GetType().GetProperty(name) != null);
            ((IMvxCommand)viewModel.GetType().GetProperty(command).GetValue(viewModel)).Execute(null);
            return Task.FromResult(true);
        }
    }

    /// <summary>The Secret Server jobs of Core's SecretServerSecretManager against the stand-in Secret Server.</summary>
    [Collection("Mvx.IoCProvider")]
    public sealed class SecretServerSecretManagerTests : IDisposable
    {
        private readonly SecretServerHost host = new SecretServerHost();

        public void Dispose() => host.Dispose();

        private (SecretServerSecretManager Manager, DialogUser User) Manager(SecretServerRepository repository)
        {
            var navigation = DispatchProxy.Create<IMvxNavigationService, DialogUser>();
            host.Container.RegisterDelegate(typeof(IMvxNavigationService), _ => navigation, Reuse.Singleton, ifAlreadyRegistered: IfAlreadyRegistered.Replace);
            host.Container.RegisterDelegate(_ => Quiet.Of<IMvxTextProvider>(("GetText", "text")), Reuse.Singleton);
            host.Container.RegisterDelegate<ILocalization>(r => new LocalizationFacade(r.Resolve<IMvxTextProvider>()), Reuse.Singleton);
            host.Container.Register<FluentValidation.IValidatorFactory, DryIocValidatorFactory>(Reuse.Singleton);
            host.Container.Register<IValidation, ValidationFacade>(Reuse.Singleton);
            host.Container.Register<FluentValidation.IValidator<SecretServerRepository>, SecretServerRepositoryValidator>(Reuse.Singleton);
            host.Container.RegisterDelegate(_ => Quiet.Of<IAppWaitStateManager>(), Reuse.Singleton);

            var manager = new SecretServerSecretManager(host.Container, Quiet.Of<ISecretRepositoriesProvider>(("GetRepository", repository)),
                navigation, Quiet.Of<IConfigurationManager>(("get_IsConfigurationUnlocked", true)), host.Resolve<ILocalization>(),
                host.Resolve<IMvxMessenger>(), NullLoggerFactory.Instance, host.Resolve<IAppWaitStateManager>());
            return (manager, (DialogUser)(object)navigation);
        }

        [Fact]
        public async Task ChecksASecretOutThroughTheWizardWatchesExtendsAndChecksItIn()
        {
            using var server = new StandInServer();
            var repository = SecretServerHost.Repository(server.Url);
            var (manager, user) = Manager(repository);
            var ticks = new List<SecretServerSecretCheckoutTimerMessage>();
            using var subscription = host.Resolve<IMvxMessenger>().Subscribe<SecretServerSecretCheckoutTimerMessage>(ticks.Add);

            var opened = await manager.AccessSecretWizard(new SecretServerSecret { Id = "103", SecretRepositoryId = repository.Id });
            var data = await manager.AccessSecret(opened);
            for (var i = 0; i < 50 && ticks.Count == 0; i++)
                await Task.Delay(100);
            var extension = await manager.ExtendCheckoutSecret(opened);
            await manager.CheckinSecret(opened);
            var after = await manager.AccessSecret(opened);
            manager.StopWatchingCheckoutTimer();

            Assert.Equal(new[] { typeof(SecretCheckoutRequiredDialogViewModel), typeof(EnterTextDialogViewModel) }, user.Shown);
            Assert.NotEmpty(opened.Launchers);
            Assert.True(data.IsCheckedOutByMe);
            Assert.Equal(30, ticks[0].SecretData.CheckOutMinutesRemaining);
            Assert.Equal(60, extension.CheckOutMinutesRemaining);
            Assert.Equal(AccessSecretError.SecretCheckoutPending, after.AccessSecretError);
        }

        [Fact]
        public async Task OpensACommentRequiredSecretWithTheUsersComment()
        {
            var data = Path.Combine(Path.GetTempPath(), $"secretserver-comment-{Guid.NewGuid():N}.json");
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "SecretServer", "secretserver-data.json")));
            json["secrets"].First(s => (int)s["id"] == 102)["requiresComment"] = true;
            File.WriteAllText(data, json.ToString());
            using var server = new StandInServer("--data", data);
            var repository = SecretServerHost.Repository(server.Url);
            var (manager, user) = Manager(repository);
            var secret = new SecretServerSecret { Id = "102", SecretRepositoryId = repository.Id };

            var state = await manager.AccessSecret(secret);
            var opened = await manager.AccessSecretWizard(secret);

            Assert.Equal(AccessSecretError.ValidateSecretAccessCommentRequired, state.AccessSecretError);
            Assert.Equal(new[] { typeof(SecretCommentRequiredDialogViewModel) }, user.Shown);
            Assert.NotEmpty(opened.Launchers);
        }

        [Fact]
        public async Task ACancelledCheckoutOpensNothingAndLeavesTheSecretCheckedIn()
        {
            using var server = new StandInServer();
            var repository = SecretServerHost.Repository(server.Url);
            var (manager, user) = Manager(repository);
            user.Cancel = true;
            var secret = new SecretServerSecret { Id = "103", SecretRepositoryId = repository.Id };

            await Assert.ThrowsAsync<OperationCanceledException>(() => manager.AccessSecretWizard(secret));
            var after = await manager.AccessSecret(secret);

            Assert.Equal(AccessSecretError.SecretCheckoutPending, after.AccessSecretError);
        }
    }
}
