using System.Net.Http.Headers;
using System.Reflection;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Validation;
using Dratanor.ConnectionManager.Tests.SecretServer;
using DryIoc;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>The user in front of the access request dialog: a reason and a time range, then send; notes are confirmed.</summary>
    public class AccessRequestUser : DispatchProxy
    {
        public List<Type> Shown { get; } = new List<Type>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IMvxNavigationService.Close))
                return Task.FromResult(true);

            var viewModel = (IMvxViewModel)args[0];
            Shown.Add(viewModel.GetType());
            viewModel.Prepare();
            viewModel.GetType().GetMethod(nameof(IMvxViewModel<object>.Prepare), new[] { args[1].GetType() }).Invoke(viewModel, new[] { args[1] });
            viewModel.Initialize().Wait();

            if (viewModel is SecretAccessRequestDialogViewModel access)
            {
                access.Comment = "payroll run";
                access.TimeRange = TimeRange.OneHour;
                access.SubmitCommand.Execute(null);
            }
            else
            {
                ((IMvxCommand)viewModel.GetType().GetProperty("ConfirmCommand").GetValue(viewModel)).Execute(null);
            }

            return Task.FromResult(true);
        }
    }

    /// <summary>Opening a Secret Server secret that requires approval: the access request, its review by another user, the open.</summary>
    [Collection("Mvx.IoCProvider")]
    public sealed class AccessRequestTests : IDisposable
    {
        private readonly SecretServerHost host = new SecretServerHost();

        public void Dispose() => host.Dispose();

        [Fact]
        public async Task RequestsAccessWithReasonAndTimeRangeAndOpensTheSecretOnceApproved()
        {
            using var server = new StandInServer();
            var repository = SecretServerHost.Repository(server.Url);
            var navigation = DispatchProxy.Create<IMvxNavigationService, AccessRequestUser>();
            var user = (AccessRequestUser)(object)navigation;
            host.Container.RegisterDelegate(typeof(IMvxNavigationService), _ => navigation, Reuse.Singleton, ifAlreadyRegistered: IfAlreadyRegistered.Replace);
            host.Container.RegisterDelegate(_ => Quiet.Of<IMvxTextProvider>(("GetText", "text")), Reuse.Singleton);
            host.Container.RegisterDelegate<ILocalization>(r => new LocalizationFacade(r.Resolve<IMvxTextProvider>()), Reuse.Singleton);
            host.Container.Register<FluentValidation.IValidatorFactory, DryIocValidatorFactory>(Reuse.Singleton);
            host.Container.Register<IValidation, ValidationFacade>(Reuse.Singleton);
            host.Container.RegisterDelegate(_ => Quiet.Of<IAppWaitStateManager>(), Reuse.Singleton);
            var manager = new SecretServerSecretManager(host.Container, Quiet.Of<ISecretRepositoriesProvider>(("GetRepository", repository)),
                navigation, Quiet.Of<IConfigurationManager>(("get_IsConfigurationUnlocked", true)), host.Resolve<ILocalization>(),
                host.Resolve<IMvxMessenger>(), NullLoggerFactory.Instance, host.Resolve<IAppWaitStateManager>());
            var secret = new SecretServerSecret { Id = "402", SecretRepositoryId = repository.Id };

            // the request is sent; the secret stays closed while it waits
            await Assert.ThrowsAsync<OperationCanceledException>(() => manager.AccessSecretWizard(secret).WaitAsync(TimeSpan.FromSeconds(30)));

            // a second user sees the pending request and approves it
            using var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = JObject.Parse(await (await http.PostAsync("oauth2/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "asmith", ["password"] = "Spring-2026!"
            }))).Content.ReadAsStringAsync());
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            var stored = (JObject)Assert.Single(JArray.Parse(await http.GetStringAsync("api/v1/secrets/402/accessrequests")));
            var approval = await http.PostAsync("api/v1/secrets/accessrequests/actions", new StringContent(
                new JObject { ["secretAccessRequestId"] = stored["secretAccessRequestId"], ["status"] = "Approved" }.ToString(), System.Text.Encoding.UTF8, "application/json"));

            var opened = await manager.AccessSecretWizard(secret).WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(new[] { typeof(SecretAccessRequestDialogViewModel), typeof(NotifyDialogViewModel) }, user.Shown);
            Assert.Equal("Pending", (string)stored["status"]);
            Assert.Equal("payroll run", (string)stored["requestComment"]);
            Assert.Equal(TimeSpan.FromHours(1), (DateTime)stored["expirationDate"] - (DateTime)stored["startDate"]);
            Assert.True(approval.IsSuccessStatusCode);
            Assert.NotEmpty(opened.Launchers);
        }
    }
}
